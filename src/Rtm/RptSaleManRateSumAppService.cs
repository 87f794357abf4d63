/*
 * Builds the SQL and parameters for a per-branch, per-salesperson commission summary, where sales
 * totals from daily salesperson sums are joined to summed commission flow rows. GetSqlString picks
 * one of two query templates using the sale setting RptSalemanProfit. It fills four placeholders:
 * a filter for the sales subquery, a filter for the commission subquery, a filter on the joined
 * rows, and the sale_rate setting. GetParams supplies the @ parameters those filters name, keyed
 * on the same conditions. GetSumSqlString returns the totals columns for whichever template the
 * same setting selects, and GetDefaultSort orders rows by branch_no.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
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
    /// The RptSaleManRateSumDTO type argument carries one row of the query output, and its property
    /// names match the query's column aliases.
    /// </summary>
    public class RptSaleManRateSumAppService : BaseReportAppService<RptSaleManRateSumDTO>
    {
        /// <summary>
        /// Supplies the RptSalemanProfit switch, which GetSqlString and GetSumSqlString each read
        /// separately; the two reads must agree, because the totals list names columns that only
        /// one template has.
        /// </summary>
        private ISaleSettingService _saleSet;
        /// <summary>
        /// Source of the sale_rate system value that becomes placeholder {3} in the query text.
        /// </summary>
        private ISysSettingService _iSysSettingService;

        /// <summary>
        /// Creates concrete services directly, so each report instance gets its own pair and there
        /// is no constructor argument through which to substitute them.
        /// </summary>
        public RptSaleManRateSumAppService()
        {
            this._saleSet = new SaleSettingService();
            _iSysSettingService = new SysSettingService();
        }

        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Reads the sale_rate system value as a string, with "0" passed as its default; if the
            // rate stays 0, every commission flow row that has a sale_id puts its whole amount
            // into deduct_amt2.
            string dpFmRate = _iSysSettingService.GetSystemValByVarId("sale_rate", "0", false);
            // The decimal is later inlined into the SQL text through string.Format rather than
            // sent as a SqlParameter.
            decimal sale_rate = SIConverter.TryDec(dpFmRate);
            // Both templates join subquery a (sales) to b (commission flow summed per branch and
            // sale_man) on branch and salesperson; in the profit template the join is LEFT, so a
            // salesperson with sales but no commission rows gets 0 for dpfm_amt, dpfm_amt1,
            // dpfm_amt2 and deduct_qty.
            string sqlString;
            // A setting value of 1 selects the template with cost and profit columns; any other
            // value selects the one without them.
            if (this._saleSet.RptSalemanProfit() == 1)
            {
                // Derived table y yields one row per daily salesperson item record: net quantity
                // and money are sales minus returns, and cost_qty also adds the sent quantity, so
                // 10 sold, 2 returned and 1 sent gives sale_qty 8 and cost_qty 9. Unit cost cp
                // comes from t_da_jxc_daysum for the same item, date and first four characters of
                // the branch number, else from the record's own cost_price, else 0. Subquery a
                // groups by branch and salesperson; profit_amt 1000 minus 800 gives 200 and
                // profit_rate 0.2, and profit_rate is 0 when sale_money is 0.
                sqlString = @"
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
                        dpfm_amt1 = ISNULL(b.deduct_amt1, 0) ,
                        dpfm_amt2 = ISNULL(b.deduct_amt2, 0) ,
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
                        ) a
                        LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                            t_da_saleman_deduct_flow.sale_man ,
                                            deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                            deduct_amt = SUM(t_da_saleman_deduct_flow.deduct_amt),
                                            deduct_amt1 = SUM(case when t_da_saleman_deduct_flow.sale_id is null then t_da_saleman_deduct_flow.deduct_amt else t_da_saleman_deduct_flow.deduct_amt * {3} end),
                                            deduct_amt2 = SUM(case when t_da_saleman_deduct_flow.sale_id is null then 0 else t_da_saleman_deduct_flow.deduct_amt * (1 - {3}) end)
                                    FROM    t_da_saleman_deduct_flow
                                            INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                    {1}
                                    GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                            t_da_saleman_deduct_flow.sale_man
                                  ) b ON b.sale_man = a.sale_id
                                         AND b.branch_no = a.branch_no 
                {2}";
            }
            else
            {
                // Non-profit variant. Unlike the profit variant it uses a RIGHT JOIN, so
                // commission rows without matching sales still appear, with null sales columns.
                // Its deduct_qty is not null-guarded. Its split is the same as the profit variant:
                // deduct_amt1 takes rate times the amount and deduct_amt2 takes (1 - rate).
                sqlString = @"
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
                        dpfm_amt1 = ISNULL(b.deduct_amt1, 0) ,
                        dpfm_amt2 = ISNULL(b.deduct_amt2, 0) ,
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
                                            --cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
                                            --case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
                                    
                                    
                                  FROM      t_da_saleman_daysum s
                                            INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
                                            LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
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
                        right JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                            t_da_saleman_deduct_flow.sale_man ,
                                            deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                            deduct_amt = SUM(t_da_saleman_deduct_flow.deduct_amt),
                                            deduct_amt1 = SUM(case when t_da_saleman_deduct_flow.sale_id is null then t_da_saleman_deduct_flow.deduct_amt else t_da_saleman_deduct_flow.deduct_amt * {3} end),
                                            deduct_amt2 = SUM(case when t_da_saleman_deduct_flow.sale_id is null then 0 else t_da_saleman_deduct_flow.deduct_amt * (1 - {3}) end)
                                    FROM    t_da_saleman_deduct_flow
                                            INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                    {1}
                                    GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                            t_da_saleman_deduct_flow.sale_man
                                  ) b ON b.sale_man = a.sale_id
                                         AND b.branch_no = a.branch_no 
                {2}";
            }

            // whereSql feeds {0} and filters y rows before grouping, whereSql2 feeds {1} and
            // filters commission flow rows before their grouping, and where3 feeds {2} and filters
            // the joined result rows by alias a.
            StringBuilder whereSql = new StringBuilder();
            StringBuilder whereSql2 = new StringBuilder();
            StringBuilder where3 = new StringBuilder();
            // A date bound is applied to both the sales rows and the commission rows, so both
            // sides cover the same period, and a blank string counts as absent. GetParams adds
            // @beginDate under the same test; the two tests must stay in step, or the query would
            // name a parameter that was never supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND y.oper_date >= @beginDate ");
                whereSql2.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
            }
            // Same pairing for @endDate; GetParams widens a past end date to its last second, so
            // <= includes that whole day.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND y.oper_date <= @endDate ");
                whereSql2.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
            }
            // LIKE is given the value to which GetParams appends %, so a branch_no of "01" matches
            // every branch number starting with 01.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND y.branch_no LIKE @branch_no");
                whereSql2.Append(" AND t_da_saleman_deduct_flow.branch_no LIKE @branch_no");
            }
            // The sales side matches the salesperson through y.sale_id and the commission side
            // through its sale_man column.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND y.sale_id LIKE @sale_man");
                whereSql2.Append(" AND t_da_saleman_deduct_flow.sale_man LIKE @sale_man");
            }
            // sale_man2 narrows only the commission flow rows by their sale_id column and leaves
            // the sales totals unfiltered.
            if (conditions.ContainsKey("sale_man2") && !string.IsNullOrEmpty(conditions["sale_man2"].ToObject<string>().Trim()))
            {
                whereSql2.Append(" AND t_da_saleman_deduct_flow.sale_id LIKE @sale_man2");
            }

            //类别
            var clsGrant = GrantByClass("y", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The class and brand grants for the sales side use alias y, whose item_clsno and
            // item_brand come from t_bd_item_info inside the derived table.
            whereSql.Append(clsGrant);
            //品牌
            var brand = GrantByBrand("y", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereSql.Append(brand);

            //类别
            clsGrant = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The same grants are built again for the commission side and qualified by
            // t_bd_item_info, which that subquery joins directly; without them, commission and
            // sales would cover different item sets.
            whereSql2.Append(clsGrant);
            //品牌
            brand = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereSql2.Append(brand);

            //店铺
            var branch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The branch grant goes only into {2}, so it filters by a.branch_no after both
            // aggregates are formed.
            where3.Append(branch);

            // Fragments are appended after WHERE 1=1, so each one joins it as a further condition;
            // an empty builder leaves its placeholder as an empty string, and that level of the
            // query stays unfiltered.
            var whereCase = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";
            var whereCase2 = whereSql2.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql2.ToString()) : "";
            var whereCase3 = where3.Length > 0 ? string.Format(" WHERE 1=1 {0}", where3.ToString()) : "";
            // Placeholder order is fixed: {0} to {2} are the WHERE clauses, and {3} is sale_rate,
            // used twice in the commission split. With sale_rate 0.3, a flow row with a sale_id
            // and deduct_amt 100 adds 30 to deduct_amt1 and 70 to deduct_amt2, while one without a
            // sale_id adds all 100 to deduct_amt1. The rate column is deduct_amt over sale_money,
            // so 50 / 1000 gives 0.05, and it is 0 when sale_money is 0.
            var sql = string.Format(sqlString, whereCase, whereCase2, whereCase3,sale_rate);
            return sql;
        }

        /// <summary>
        /// The sort column is an alias that both templates output.
        /// </summary>
        protected override string GetDefaultSort()
        {
            //按店号排序
            return "branch_no";
        }

        /// <summary>
        /// Builds the SqlParameters that match the filters GetSqlString writes; time is the
        /// caller's end moment and is used only for end dates of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();
            DateTime? temp;
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion yields null, an early fixed date is used instead, so the lower
                // bound excludes nothing.
                temp = conditions["beginDate"].ToObject<DateTime?>();
                var bTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (temp.HasValue)
                    bTime = (DateTime)temp;
                paramList.Add(new SqlParameter("@beginDate", bTime));
            }

            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                temp = conditions["endDate"].ToObject<DateTime?>();
                // This far-future fallback applies when the conversion yields null, so the upper
                // bound then excludes nothing.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (temp.HasValue)
                {
                    //查询日期不早于今天时取传入时间，否则取查询日期当天结束
                    DateTime searchDate = (DateTime)temp;
                    DateTime nowTime = DateTime.Now;
                    // An end date of today or later, with a time supplied, uses that time as the
                    // bound. Otherwise the bound is 23:59:59 on the end date, so a past day D
                    // includes every record on D; today with a null time also takes the else
                    // branch.
                    if (DateTime.Compare(searchDate, nowTime.Date) >= 0 && time.HasValue)
                        endTime = (DateTime)time;
                    else
                        endTime = ((DateTime)temp).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paramList.Add(new SqlParameter("@endDate", endTime));
            }
            //店号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE filters into prefix matches, and @sale_man and
                // @sale_man2 below are handled the same way.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //营业员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man2") && !string.IsNullOrEmpty(conditions["sale_man2"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sale_man2", conditions["sale_man2"].ToObject<string>().Trim() + "%"));
            }
            // Conditions that are absent or blank add no parameter, which matches GetSqlString
            // writing no reference to them.
            return paramList;
        }

        /// <summary>
        /// Reads the setting again, so the list it returns matches the template GetSqlString chose
        /// only while that setting is unchanged between the two calls.
        /// </summary>
        protected override string GetSumSqlString()
        {
            if (this._saleSet.RptSalemanProfit() == 1)
            {
                // The profit totals include profit_amt, which only this template outputs, and
                // leave out dpfm_amt1 and dpfm_amt2; profit_rate and rate appear in neither list.
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(profit_amt) AS profit_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
            else
            {
                // profit_amt must stay out of this list because this template lacks that column;
                // the split commission totals dpfm_amt1 and dpfm_amt2 are summed instead.
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(dpfm_amt1) AS dpfm_amt1,SUM(dpfm_amt2) AS dpfm_amt2,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
        }

    }
}
