/*
 * Builds the SQL, parameters and totals expression for a report that sums, per branch and
 * salesperson, sales from daily sale summaries and commission from deduction flow rows. A sales
 * setting read through _saleSet chooses one of two query templates, one of which also works out
 * gross profit from cost prices. Request conditions become three WHERE fragments, which are put
 * into the template's placeholders. GetParams supplies the matching @ parameters from the same
 * conditions. GetSumSqlString reads the same setting, so the totals only name columns that the
 * chosen query returns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 营业员提成汇总
    /// </summary>
    public class RptSaleManPercentageSumAppService : BaseReportAppService<RptSaleManPercentageSumDTO>
    {
        /// <summary>
        /// Source of the sales setting that decides whether profit columns are computed; it is read
        /// on every GetSqlString and GetSumSqlString call, not cached.
        /// </summary>
        private ISaleSettingService _saleSet;

        /// <summary>
        /// Creates the SaleSettingService itself, so this class cannot be handed a different
        /// setting source.
        /// </summary>
        public RptSaleManPercentageSumAppService()
        {
            _saleSet = new SaleSettingService();
        }
        /// <summary>
        /// 获取SQL语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions
                                             , string currentOperId
                                             , string currentBranchNo
                                             , string currentBranchTradeType
                                             , bool isAreaLogin
                                             , string currentAreaNo
             )
        {
            // Each template has three placeholders: {0} filters daily sale rows (alias y) before
            // they are grouped into subquery a, {1} filters deduction flow rows before they are
            // grouped into subquery b, and {2} filters the joined rows t before the outer GROUP
            // BY.
            string strProcSql = "";
            // Both templates start from t_rm_saleman and left-join a by sale id, then left-join b
            // on salesperson and a.branch_no. A salesperson with no a row therefore gets no b row
            // either. dpfm_amt is deduct_amt plus break_amt with nulls as 0. rate is deduct_amt
            // divided by sale_money, 0 when sales are exactly 0; a null sale_money fails the CASE
            // match and gives null.
            if (_saleSet.RptSalemanProfit() == 1)
            {
               // The profit variant prices cost_qty (sold minus returned plus sent) at cp, which
               // is the cost price from t_da_jxc_daysum for the same item, day and first four
               // branch characters, or else the day-sum's own cost price, or 0. Example: sales
               // 100, cost_qty 10 at cp 8 gives profit_amt 20 and profit_rate 0.2; zero or null
               // sales give profit_rate 0.
               strProcSql = @"
                select t.branch_no,t.branch_name,t.sale_man,t.sale_name,t.sale_qty,t.send_qty,t.return_qty,deduct_qty=sum(t.deduct_qty),
				t.sale_money,t.profit_amt,t.profit_rate,dpfm_amt=sum(t.dpfm_amt),deduct_amt=sum(t.deduct_amt),break_amt=sum(t.break_amt),rate=sum(t.rate)
				from(
				SELECT  a.branch_no ,
                        a.branch_name ,
                        sale_man=s.sale_id ,
                        s.sale_name ,
                        a.sale_qty ,
                        a.send_qty ,
                        a.return_qty,
                        b.deduct_qty,
                        a.sale_money ,
                        a.profit_amt,
                        a.profit_rate,
                        dpfm_amt = ISNULL(b.deduct_amt, 0) + ISNULL(b.profit_amt, 0) ,
                        deduct_amt = ISNULL(b.deduct_amt, 0),
                        break_amt = ISNULL(b.profit_amt, 0),
                        (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                FROM  t_rm_saleman s
				 left join   ( 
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
                                            saleman.sale_id ,
                                            saleman.sale_name ,
                                            s.oper_date,
                                            t_bd_item_info.item_no,
                                            t_bd_item_info.item_clsno,
                                            t_bd_item_info.item_brand,
                                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                            send_qty=s.pos_send_qty ,
                                            return_qty = s.pos_ret_qty,
                                            sale_money = s.pos_amt - s.pos_ret_amt,
                                            cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
                                            case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
                                    
                                    
                                  FROM      t_da_saleman_daysum s
                                            INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
                                            LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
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
                        ) a  on a.sale_id = s.sale_id
                        LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                            t_da_saleman_deduct_flow.sale_man ,
                                            deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                            deduct_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end),
                                            profit_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
                                    FROM    t_da_saleman_deduct_flow
                                            INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                    {1}
                                    GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                            t_da_saleman_deduct_flow.sale_man
                                  ) b ON b.sale_man = s.sale_id
                                         AND b.branch_no = a.branch_no 
				) t 
				{2}
				group by t.branch_no,t.branch_name,t.sale_man,t.sale_name,t.sale_qty,t.send_qty,t.return_qty,t.sale_money,t.profit_amt,t.profit_rate
                ";
            }
            else
            {
                // In both variants, a flow row with an empty or null sale_id has its profit_amt
                // folded into deduct_amt, and its break amount is 0. Example: deduct 5 and profit
                // 2 give deduct_amt 7 and profit 0 without a sale_id, but deduct 5 and profit 2
                // with one.
                strProcSql = @"
                select t.branch_no,t.branch_name,t.sale_man,t.sale_name,t.sale_qty,t.send_qty,t.return_qty,deduct_qty=sum(t.deduct_qty),
					   t.sale_money,dpfm_amt=sum(t.dpfm_amt),deduct_amt=sum(t.deduct_amt),break_amt=sum(t.break_amt),rate=sum(t.rate)
				from(
				SELECT  a.branch_no ,
                        a.branch_name ,
                        sale_man=s.sale_id ,
                        s.sale_name ,
                        a.sale_qty ,
                        a.send_qty ,
                        a.return_qty,
                        b.deduct_qty,
                        a.sale_money ,
                        dpfm_amt = ISNULL(b.deduct_amt, 0) + ISNULL(b.profit_amt, 0) ,
                        deduct_amt = ISNULL(b.deduct_amt, 0),
                        break_amt =ISNULL(b.profit_amt, 0),
                        (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                FROM  t_rm_saleman s
				 left join   ( 
                                   select branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            sale_qty = sum(sale_qty),
                                            send_qty = sum(send_qty),
                                            return_qty = sum(return_qty),
                                            sale_money = sum(sale_money)
                                  from 
                                  (
                                            SELECT    f.branch_no ,
                                            f.branch_name ,
                                            saleman.sale_id ,
                                            saleman.sale_name ,
                                            s.oper_date,
                                            t_bd_item_info.item_no,
                                            t_bd_item_info.item_clsno,
                                            t_bd_item_info.item_brand,
                                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                            send_qty=s.pos_send_qty ,
                                            return_qty = s.pos_ret_qty,
                                            sale_money = s.pos_amt - s.pos_ret_amt
                                  FROM      t_da_saleman_daysum s
                                            INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
                                            LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
                                            LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no
                             ) y                  
                            {0}
                          GROUP BY  branch_no ,
                                    branch_name ,
                                    sale_id ,
                                    sale_name
                        ) a  on a.sale_id = s.sale_id
                        LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                            t_da_saleman_deduct_flow.sale_man ,
                                            deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                           deduct_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end),
                                            profit_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
                                    FROM    t_da_saleman_deduct_flow
                                            INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                    {1}
                                    GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                            t_da_saleman_deduct_flow.sale_man
                                  ) b ON b.sale_man = s.sale_id
                                         AND b.branch_no = a.branch_no 
				) t 
				 {2}
				group by t.branch_no,t.branch_name,t.sale_man,t.sale_name,t.sale_qty,t.send_qty,t.return_qty,t.sale_money
                ";
            }

            // strWhere goes into {0}, strWhere1 into {1} and strWhere2 into {2}. The sale side and
            // the commission side get the same date, branch, salesperson and item filters, so both
            // cover the same scope.
            System.Text.StringBuilder strWhere = new System.Text.StringBuilder();
            System.Text.StringBuilder strWhere1 = new System.Text.StringBuilder();
            System.Text.StringBuilder strWhere2 = new System.Text.StringBuilder();

            // strWhere2 always gets one of these zero filters. dpfm_amt is never null because of
            // its ISNULLs. Without filter_zero, only rows with commission are kept. With
            // filter_zero, rows with non-zero sales but no commission are kept as well. Rows with
            // null or zero sales and no commission are dropped either way.
            if (conditions.ContainsKey("filter_zero") && !string.IsNullOrEmpty(conditions["filter_zero"].ToObject<string>().Trim()))
            {
                strWhere2.Append(" AND (( t.sale_money <>0 and t.dpfm_amt=0) or t.dpfm_amt<>0) ");
            }
            else
            {
                strWhere2.Append(" AND t.dpfm_amt <> 0 ");
            }

            // The date bounds compare against @beginDate and @endDate, which GetParams adds under
            // exactly the same key checks. The two methods must keep testing the same conditions,
            // or the SQL names a parameter that is never supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND y.oper_date >= @beginDate ");
                strWhere1.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND y.oper_date <= @endDate ");
                strWhere1.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
            }

            // Branch and salesperson filters reach all three levels, including the outer t rows,
            // which still carry branch_no and sale_man.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND y.branch_no LIKE @branch_no");
                strWhere1.Append(" AND t_da_saleman_deduct_flow.branch_no LIKE @branch_no");
                strWhere2.Append(" AND t.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND y.sale_id LIKE @sale_man");
                strWhere1.Append(" AND t_da_saleman_deduct_flow.sale_man LIKE @sale_man");
                strWhere2.Append(" AND t.sale_man LIKE @sale_man");
            }
            // Item class, brand and number filters can only reach y and the flow rows: after
            // grouping, t has no item columns.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND y.item_clsno LIKE @item_clsno");
                strWhere1.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND y.item_brand LIKE @item_brand");
                strWhere1.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND y.item_no LIKE @item_no");
                strWhere1.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            // Permission fragments for item class and brand are added to both inner sources, using
            // each source's own alias. They are appended after " WHERE 1=1", so each must be empty
            // or begin with a connective such as AND.
            string strWherePart = GrantByClass("y", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(strWherePart);
            strWherePart = GrantByBrand("y", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(strWherePart);
            strWherePart = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere1.Append(strWherePart);
            strWherePart = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere1.Append(strWherePart);
            // The branch permission fragment is applied only at the outer level, to t.branch_no.
            string strWherePart1 = GrantByBranch("t", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere2.Append(strWherePart1);
            // The "1=1" lets every fragment begin with AND. An empty builder yields no WHERE
            // clause at all, while strWhere2 is never empty because of the zero filter.
            string sWhere = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            string sWhere1 = strWhere1.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere1.ToString()) : "";
            string sWhere2 = strWhere2.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere2.ToString()) : "";
            // string.Format fills {0}, {1} and {2}, so any literal brace added to either template
            // would have to be doubled.
            string sql = string.Format(strProcSql, sWhere, sWhere1,sWhere2);
            return sql;
        }

        /// <summary>
        /// Returns branch_no, one of the columns the outer select returns in both variants.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();
            DateTime? beginDate;
            // If the begin token converts to null, a fixed early date is used, so the lower bound
            // still applies.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    beginDateTime = beginDate.Value;
                ret.Add(new SqlParameter("@beginDate", beginDateTime));
            }

            // The end date defaults to a fixed far-future date. For today or a later day, the
            // caller-supplied time is used when one is given. For any earlier day the bound
            // becomes that day at 23:59:59, so the whole last day is included. Example: a past day
            // D becomes D 23:59:59.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                beginDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    DateTime nowdateTime = beginDate.Value;
                    DateTime today = DateTime.Now;
                    // The comparison uses the local clock's date, and a time portion on the
                    // supplied end date counts too.
                    if (DateTime.Compare(nowdateTime, today.Date) >= 0 && time.HasValue)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        endDateTime = beginDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ret.Add(new SqlParameter("@endDate", endDateTime));
            }

            // The trimmed value plus "%" turns the LIKE into a prefix match. Example: branch "01"
            // becomes "01%", which matches 01, 0101 and so on.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return ret;
        }

        /// <summary>
        /// 合计SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals follow the same setting as GetSqlString, so SUM(profit_amt) is only named
            // when the query returns that column. The ratios rate and profit_rate are never
            // summed.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(deduct_amt) AS deduct_amt,SUM(break_amt) AS break_amt,SUM(profit_amt) AS profit_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
            else
            {
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(deduct_amt) AS deduct_amt,SUM(break_amt) AS break_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
        }
    }
}
