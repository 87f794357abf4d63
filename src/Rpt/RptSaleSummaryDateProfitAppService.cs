/*
 * Produces per-branch, per-day sales and gross-profit figures from t_da_jxc_daysum, with cost
 * taken as net quantity times cost_price. GetSqlString builds the grouped SQL and fills three
 * filter slots. GetParams builds the SqlParameter list from the same conditions, and each @name
 * used by a fragment must be added under the identical test. GetSumSqlString gives a totals column
 * list, and GetDefaultSort orders rows by branch and then day.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Only overrides hooks of BaseReportAppService; it keeps no fields, and the base class drives
    /// the calls.
    /// </summary>
    public class RptSaleSummaryDateProfitAppService : BaseReportAppService<RptSaleSummaryDateProfitDTO>
    {
        /// <summary>
        /// Fixed at true for this report; the base class reads it.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// {0} extends the ON clause of item join c, {1} extends the ON clause of branch join b,
        /// and {2} follows the quantity test in WHERE. Both joins are inner, so a failed ON test
        /// drops the row. avg_rate returns 0 before dividing when summed sales are 0 or NULL;
        /// otherwise profit 60 on sales 100 gives 0.6.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Net quantity adds pos_send_qty and subtracts pos_ret_qty. For example, 10 sold, 2
            // returned and 1 sent at cost_price 5 gives cost 45, and sales 100 with kb_amt2 5 then
            // give profit 60. A NULL so_amt, pos_amt or pos_ret_amt counts as 0 in the sales amount;
            // the other terms have no ISNULL, so a NULL in any of them drops that row's term from
            // the sums. Only rows with a non-zero quantity or kb_amt2 are kept, so
            // rows with amounts but zero quantities are left out. The {0}, {1} and {2} slots go
            // through string.Format, so literal braces must be doubled.
            string sqlString = @"SELECT b.branch_no,b.branch_name,a.oper_date,
                                   SUM(isnull(a.pos_amt,0)-isnull(a.pos_ret_amt,0)+isnull(a.so_amt,0)) AS so_amt,
                                   SUM((a.pos_qty-a.pos_ret_qty+a.pos_send_qty+a.so_qty)*a.cost_price) AS avg_cost_amt,
                                   SUM(a.pos_amt-a.pos_ret_amt) AS pos_amt,
                                   SUM(a.so_amt) AS pf_amt,
                                   isnull(sum(a.pos_amt-a.pos_ret_amt+a.so_amt-(a.pos_qty-a.pos_ret_qty+a.pos_send_qty+a.so_qty)*a.cost_price + isnull(A.kb_amt2,0)),0) AS avg_profit_amt,
                                   CASE ISNULL(SUM(isnull(a.so_amt,0)+isnull(a.pos_amt,0)-isnull(a.pos_ret_amt,0)),0) WHEN 0 THEN 0 
                                   ELSE (ISNULL(SUM(a.pos_amt-a.pos_ret_amt+a.so_amt-(a.pos_qty-a.pos_ret_qty+a.pos_send_qty+a.so_qty)*a.cost_price + isnull(A.kb_amt2,0)),0)) /ISNULL(SUM(isnull(a.pos_amt,0)-isnull(a.pos_ret_amt,0)+isnull(a.so_amt,0)),1) END AS avg_rate,
                                   
                                   sum((isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0))/(1+isnull(a.sale_tax,c.sale_tax))) as not_tax_amt,
                                   sum(((a.pos_qty-a.pos_ret_qty+a.pos_send_qty+a.so_qty)*a.cost_price)/(1+isnull(a.purchase_tax,c.purchase_tax))) as not_tax_cost_amt,
                                   
                                   isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt 
                                   FROM t_da_jxc_daysum a with(nolock)  
                                   INNER JOIN t_bd_item_info c with(nolock) ON c.item_no= a.item_no {0} 
                                   INNER JOIN t_bd_branch_info b with(nolock) ON b.branch_no=a.branch_no {1} 
                            WHERE (CONVERT(varchar(10),a.oper_date,20) BETWEEN @beginDate AND @endDate) AND (a.pos_qty<>0 OR a.pos_ret_qty<>0 OR a.pos_send_qty<>0 OR so_qty<>0 or isnull(A.kb_amt2,0)<>0) {2} 
                            GROUP BY b.branch_no,oper_date,b.branch_name ";



            StringBuilder itemFilterSql = new StringBuilder();
            StringBuilder branchFilterSql = new StringBuilder();
            StringBuilder supplierFilterSql = new StringBuilder();

            // The permission fragments are placed right after an ON condition, so each must be
            // empty or begin with AND. Here they target alias c, the item table.
            string framentItem = GrantByClass("c", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            itemFilterSql.Append(framentItem);

            string framentItemBrand = GrantByBrand("c", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            itemFilterSql.Append(framentItemBrand);
            if ((conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                itemFilterSql.Append(" AND c.item_clsno like @item_clsno");
            }
            if ((conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                itemFilterSql.Append(" AND c.item_brand like @item_brand ");
            }
            // item_no is a prefix match on the item code, and GetParams adds @item_no under the
            // same test.
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                itemFilterSql.Append(" and c.item_no like @item_no ");
            }

            // Branch permission and branch_no filters go on alias b, in the branch join's ON
            // clause.
            string fragmentBranch = GrantByBranch("b", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            branchFilterSql.Append(fragmentBranch);
            if ((conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                branchFilterSql.Append(" AND b.branch_no like @branch_no");
            }
            //销售方式
            if ((conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())))
            {
                // Matches a.item_sup_flag by prefix. It goes into the WHERE slot because it tests
                // the daily summary row itself. No sup_no or branch_area filter is built in this
                // report.
                supplierFilterSql.Append(" AND a.item_sup_flag like @sale_way ");
            }

            if ((conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim())))
            {
                // Keeps branches whose first four characters of branch_no name a branch with the
                // requested trade_type.
                branchFilterSql.Append(" AND LEFT(ISNULL(b.branch_no,''),4 ) in (select branch_no from t_bd_branch_info where trade_type=@trade_type)");
            }
            // Empty builders leave their slots blank, giving the query with permission filters
            // only.
            sqlString = string.Format(sqlString, itemFilterSql, branchFilterSql, supplierFilterSql);
            return sqlString;
        }
        /// <summary>
        /// Sums the output aliases of GetSqlString, so renames must be mirrored here. avg_rate is
        /// recomputed as total profit over total sales rather than added up. There is no so_qty
        /// total because this query selects no quantity column.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate,SUM(pos_amt) AS pos_amt,SUM(pf_amt) AS pf_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(kb_sale_amt) AS kb_sale_amt,SUM(not_tax_amt) AS not_tax_amt,SUM(not_tax_cost_amt) AS not_tax_cost_amt";
        }
        /// <summary>
        /// Matches the first two grouping keys, so each branch's daily rows are listed together.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no,oper_date";
        }
        /// <summary>
        /// Date bounds are built as in the class summary. Missing dates give 1900-01-01 and
        /// 9999-01-01, a past end date extends to 23:59:59, and an end of today or later uses time
        /// when one is given.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if ((conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                var d = conditions["beginDate"].ToObject<DateTime?>();
                if (d.HasValue)
                    beginDate = d.Value;
            }
            listParams.Add(new SqlParameter("@beginDate", beginDate));
            if ((conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                var d = conditions["endDate"].ToObject<DateTime?>();
                if (d.HasValue)
                {
                    var date = d.Value;
                    // DateTime.Now.Date is the server's local day. An end date before it, or a
                    // null time, gives the 23:59:59 bound, and the SQL's day-only comparison then
                    // keeps that whole day.
                    if (DateTime.Compare(date, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                        endDate = d.Value.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
                }
            }
            listParams.Add(new SqlParameter("@endDate", endDate));
            // Each optional parameter mirrors a fragment in GetSqlString. Values are trimmed and
            // then given a trailing %, so 01 matches branch 01 and branch 0105.
            if ((conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                listParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if ((conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                listParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if ((conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                listParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Added under the same test as the item_no fragment, so the fragment never refers to a
            // missing parameter.
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if ((conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())))
            {
                listParams.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }
            if ((conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim())))
            {
                listParams.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return listParams;
        }

    }
}
