/*
 * Builds a per-branch, per-salesman report of sales made on VIP cards, where each sale is credited
 * to the salesman linked to the card. Those sales are joined with the salesman's deduction totals
 * and the ratio of deductions to sales. GetSqlString picks one of two templates by the
 * RptSalemanProfit setting, then fills three WHERE clauses: one for sales rows, one for deduction
 * rows and one for branch access on the joined result. GetParams binds the values those clauses
 * name under the same key checks, and GetSumSqlString lists the totals, again split by the
 * setting, so the three stay in step.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Report rows are RptSaleManPercentageVipDTO. The constructor creates its own
    /// SaleSettingService, and the profit setting is read through that instance.
    /// </summary>
    public class RptSaleManPercentageVipAppService : BaseReportAppService<RptSaleManPercentageVipDTO>
    {
        /// <summary>
        /// Read in both GetSqlString and GetSumSqlString. The totals list may only name columns the
        /// chosen template selects, so both calls must see the same setting value.
        /// </summary>
        private ISaleSettingService _saleSet;
        public RptSaleManPercentageVipAppService()
        {
            _saleSet = new SaleSettingService();
        }
        /// <summary>
        /// Returns the query text with its three placeholders filled. The result is assembled in
        /// SQL by joining sales aggregate a to deduction aggregate b on both sale_id and branch_no.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, 
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql;
            // A value of 1 picks the template with cost and profit columns; any other value picks
            // the one without them.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                // Inner query y turns each flow row into signed figures by sell_way: A counts +1,
                // B counts -1, and C goes only into send_qty and cost_qty. Example: A of 5 for 50,
                // B of 2 for 20 and C of 1 give sale_qty 3, return_qty 2, send_qty 1, sale_money
                // 30 and cost_qty 4. Cost price cp comes from the day summary for the item, the
                // four-character branch prefix and the date; failing that from the flow row;
                // otherwise 0. profit_amt is then 30 minus 4 times cp, and profit_rate is profit
                // over sale_money, or 0 when sale_money is 0.
                sql = @"
                SELECT  a.branch_no ,
                        a.branch_name ,
                        sale_man=a.sale_id ,
                        a.sale_name ,
                        a.sale_qty ,
                        a.send_qty ,
                        a.return_qty,
                        deduct_qty=case when b.deduct_qty is null then 0 else b.deduct_qty end,
                        a.sale_money ,
                        profit_amt,
                        a.profit_rate,
                        dpfm_amt = ISNULL(b.deduct_amt, 0) ,
                        (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                FROM    ( 
                                   select branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            sale_qty = sum(sale_qty),
                                            send_qty = sum(send_qty),
                                            return_qty = sum(return_qty),
                                            sale_money = sum(sale_money),
                                            profit_amt = sum(sale_money) - sum(cost_qty * cp),
                                            case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
                                  from 
                                  (
                                            SELECT    f.branch_no ,
                                            f.branch_name ,
                                            v.sale_id ,
                                            saleman.sale_name ,
                                            convert(varchar(10),s.oper_date,121) oper_date,
                                            t_bd_item_info.item_no,
                                            t_bd_item_info.item_clsno,
                                            t_bd_item_info.item_brand,
                                            sale_qty = (case when s.sell_way='A' then 1 WHEN s.sell_way='B' THEN -1 else 0 end) * s.sale_qnty ,
                                            send_qty= (case when s.sell_way='C' then 1 else 0 end) * s.sale_qnty ,
                                            return_qty = (case when s.sell_way='B' then 1 else 0 end) * s.sale_qnty,
                                            sale_money = (case when s.sell_way='A' then 1 WHEN s.sell_way='B' THEN -1 else 0 end) * s.sale_money,
                                            cost_qty = (case when s.sell_way='A' then 1 WHEN s.sell_way='B' THEN -1 WHEN s.sell_way='C' THEN 1 else 0 end) * s.sale_qnty,
                                            case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
                                    
                                    
                                  FROM      t_rm_saleflow s
                                            INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
                                            LEFT JOIN  t_rm_vip_info v on s.card_id = v.card_id
                                            LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = v.sale_id
                                            LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no
                                            left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
                                                                        and left(s.branch_no,4) =  m.branch_no
                                                                        and s.oper_date = m.oper_date    
                             )y                  
                            {0}
                          GROUP BY  branch_no ,
                                    branch_name ,
                                    sale_id ,
                                    sale_name
                        ) a
                        LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                            t_da_saleman_deduct_flow.sale_id ,
                                            deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                            deduct_amt = SUM(t_da_saleman_deduct_flow.profit_amt)
                                    FROM    t_da_saleman_deduct_flow
                                            INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                    {1}
                                    GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                            t_da_saleman_deduct_flow.sale_id
                                  ) b ON b.sale_id = a.sale_id
                                         AND b.branch_no = a.branch_no 
                {2}";
            }
            else
            {
                // Same shape without the day-summary join, cost and profit. deduct_qty is not
                // wrapped here, so it stays null for a salesman with no deduction rows. In both
                // templates, flow rows with no card, or a card without a salesman, get a null
                // sale_id and group together; the join to b on sale_id cannot match null, so their
                // dpfm_amt and rate are 0.
                sql = @"
                SELECT  a.branch_no ,
                        a.branch_name ,
                        sale_man=a.sale_id ,
                        a.sale_name ,
                        a.sale_qty ,
                        a.send_qty ,
                        a.return_qty,
                        b.deduct_qty,
                        a.sale_money ,
                        --profit_amt,
                        --a.profit_rate,
                        dpfm_amt = ISNULL(b.deduct_amt, 0) ,
                        (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                FROM    ( 
                                   select branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            sale_qty = sum(sale_qty),
                                            send_qty = sum(send_qty),
                                            return_qty = sum(return_qty),
                                            sale_money = sum(sale_money)
                                            --profit_amt = sum(sale_money) - sum(cost_qty * cp),
                                            --case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
                                  from 
                                  (
                                            SELECT    f.branch_no ,
                                            f.branch_name ,
                                            v.sale_id ,
                                            saleman.sale_name ,
                                            convert(varchar(10),s.oper_date,121) oper_date,
                                            t_bd_item_info.item_no,
                                            t_bd_item_info.item_clsno,
                                            t_bd_item_info.item_brand,
                                            sale_qty = (case when s.sell_way='A' then 1 WHEN s.sell_way='B' THEN -1 else 0 end) * s.sale_qnty ,
                                            send_qty= (case when s.sell_way='C' then 1 else 0 end) * s.sale_qnty ,
                                            return_qty = (case when s.sell_way='B' then 1 else 0 end) * s.sale_qnty,
                                            sale_money = (case when s.sell_way='A' then 1 WHEN s.sell_way='B' THEN -1 else 0 end) * s.sale_money
                                            --cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
                                            --case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
                                    
                                    
                                  FROM      t_rm_saleflow s
                                            INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
                                            LEFT JOIN  t_rm_vip_info v on s.card_id = v.card_id
                                            LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = v.sale_id
                                            LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no
                                            --left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
                                                                        --and left(s.branch_no,4) =  m.branch_no
                                                                        --and s.oper_date = m.oper_date    
                             )y                  
                            {0}
                          GROUP BY  branch_no ,
                                    branch_name ,
                                    sale_id ,
                                    sale_name
                        ) a
                        LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                            t_da_saleman_deduct_flow.sale_id ,
                                            deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                            deduct_amt = SUM(t_da_saleman_deduct_flow.profit_amt)
                                    FROM    t_da_saleman_deduct_flow
                                            INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                    {1}
                                    GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                            t_da_saleman_deduct_flow.sale_id
                                  ) b ON b.sale_id = a.sale_id
                                         AND b.branch_no = a.branch_no 
                {2}";
            }
            // sb fills {0} and filters y after its signed figures are computed, sbDeduct fills {1}
            // on the deduction flow, and sbAuth fills {2} on the joined result. Each filter below
            // goes into both sb and sbDeduct so that rate, deductions over sales (3 over 30 gives
            // 0.1), compares like with like.
            StringBuilder sb = new StringBuilder();
            StringBuilder sbDeduct = new StringBuilder();
            StringBuilder sbAuth = new StringBuilder();


            // y.oper_date is only the date part of the flow time (style 121 text cut to 10
            // characters) compared with a datetime parameter, so each sale counts as midnight of
            // its day. The end bound from GetParams, 23:59:59 of the end day, keeps that whole
            // day. The deduction flow is compared on its own oper_date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND y.oper_date >= @beginDate ");
                sbDeduct.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");

            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND y.oper_date <= @endDate ");
                sbDeduct.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
            }
            // Every LIKE filter here is a prefix match, because GetParams appends %: branch_no 01
            // matches 0101 and 0102.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND y.branch_no LIKE @branch_no");
                sbDeduct.Append(" AND t_da_saleman_deduct_flow.branch_no LIKE @branch_no");
            }
            // sale_man is matched against y.sale_id, which is the salesman taken from the VIP
            // card.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sb.Append(" AND y.sale_id LIKE @sale_man");
                sbDeduct.Append(" AND t_da_saleman_deduct_flow.sale_id LIKE @sale_man");
            }
            // The deduction query has no y, so its item filters point at its joined
            // t_bd_item_info.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND y.item_clsno LIKE @item_clsno");
                sbDeduct.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND y.item_brand LIKE @item_brand");
                sbDeduct.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND y.item_no LIKE @item_no");
                sbDeduct.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }

            // Class and brand access filters are built twice, once against the columns y exposes
            // and once against t_bd_item_info in the deduction query, so both halves are limited
            // the same way.
            string strClsSql = GrantByClass("y", "item_clsno",
                conditions,
                currentOperId, 
                currentBranchNo, 
                currentBranchTradeType, 
                isAreaLogin, currentAreaNo);//按商品类型权限过滤
            sb.Append(strClsSql);
            string strBrandSql = GrantByBrand("y", "item_brand", conditions, currentOperId,
                currentBranchNo,
                currentBranchTradeType,
                isAreaLogin, currentAreaNo);//按商品品牌权限过滤
            sb.Append(strBrandSql);


            strClsSql = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId,
                currentBranchNo,
                currentBranchTradeType,
                isAreaLogin, currentAreaNo);//按商品类型权限过滤
            sbDeduct.Append(strClsSql);
            strBrandSql = GrantByBrand("t_bd_item_info", "item_brand",
                conditions,
                currentOperId,
                currentBranchNo,
                currentBranchTradeType,
                isAreaLogin, currentAreaNo);//按商品品牌权限过滤
            sbDeduct.Append(strBrandSql);

            // Branch access applies to alias a in the outer query. It removes whole result rows
            // after sales and deductions are joined, rather than filtering either half.
            string strBranchSql = GrantByBranch("a", "branch_no", conditions, currentOperId,
                currentBranchNo,
                currentBranchTradeType,
                isAreaLogin, currentAreaNo);//按机构权限过滤
            sbAuth.Append(strBranchSql);

            // A builder stays empty when no condition applies, and its placeholder then becomes
            // empty text. Otherwise WHERE 1=1 lets AND-led fragments be chained after it.
            string strConditions = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string strDeductConditions = sbDeduct.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbDeduct.ToString()) : "";
            string strAuthConditions = sbAuth.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbAuth.ToString()) : "";

            // The templates contain no braces other than {0}, {1} and {2}, so string.Format fills
            // only these.
            string strResult = string.Format(sql, strConditions, strDeductConditions, strAuthConditions);

            return strResult;
        }

        /// <summary>
        /// Names a column of the outer select, which both templates return.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        protected override List<SqlParameter> GetParams(
            Dictionary<string, JToken> conditions,
            DateTime? time)
        {
            List<SqlParameter> paramsList = new List<SqlParameter>();
            DateTime? nullableValue;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                nullableValue = conditions["beginDate"].ToObject<DateTime?>();
                // When the begin value converts to null, a fixed early date is used, which leaves
                // the range open at that end.
                var beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (nullableValue.HasValue)
                    beginTime = nullableValue.Value;
                paramsList.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                nullableValue = conditions["endDate"].ToObject<DateTime?>();
                // Likewise, a far-future end applies when the end value converts to null.
                var endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (nullableValue.HasValue)
                {
                    // An end date of today or later, with a time supplied, ends the range at that
                    // time. An earlier end date is moved to 23:59:59 of that day so the whole day
                    // counts.
                    if (DateTime.Compare(nullableValue.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endTime = time.Value;
                    else
                        endTime = nullableValue.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paramsList.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The input is trimmed and given a trailing %, so 01 becomes 01% and matches any
                // code starting with 01.
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            return paramsList;
        }
        /// <summary>
        /// profit_amt is summed only in profit mode, because only that template selects it. rate
        /// and profit_rate are ratios and appear in neither list.
        /// </summary>
        protected override string GetSumSqlString()
        {
            if (_saleSet.RptSalemanProfit() == 1)
            {
                return @"SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(profit_amt) AS profit_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
            else
            {
                return @"SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
        }

    }
}
