/*
 * Produces a sales summary grouped by item class. GetSqlString returns the grouped SQL text with
 * permission filters and user filters spliced in, and GetParams returns the matching SqlParameter
 * list. GetSumSqlString supplies a totals column list and GetDefaultSort supplies the sort column.
 * The two build methods read the same conditions dictionary and must agree: each @name that a
 * fragment references has to be added by GetParams under the identical test, or the query cannot
 * run. Text filters are prefix matches, built as LIKE with a trailing % on the value.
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
    /// Only overrides hooks of BaseReportAppService and adds no fields of its own, so the base
    /// class decides when and in what order each one is called.
    /// </summary>
    public class RptSaleSummaryClassAppService : BaseReportAppService<RptSaleSummaryClassDTO>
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
        /// Filters fill three slots. {0} extends the ON clause of the item join B, {1} extends the
        /// ON clause of the branch join C, and {2} extends the WHERE clause. Both joins are inner,
        /// so a failed test in an ON clause drops the sales row just as a WHERE test would.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0}, {1} and {2} slots are filled by string.Format below, so any literal brace
            // added to this SQL must be doubled. oper_date is cut to its yyyy-mm-dd text, so rows
            // are matched by day only. Sales over one plus the tax rate gives the tax-free amount:
            // 113 at 0.13 gives 100. The item's own rate is used when the row has none. Margin
            // includes kb_amt2: profit 30 plus kb_amt2 10 on sales 200 gives 0.2. The CASE returns
            // 0 when there are no sales. In the sales sum a NULL in so_amt, pos_amt or pos_ret_amt
            // counts as 0. The left join keeps classes missing from t_bd_item_cls, with
            // a null name.
            string sqlString = @"SELECT B.item_clsno,D.item_clsname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) as avg_profit_amt,
                             CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                             isnull(sum(A.avg_profit_amt + isnull(A.kb_amt2,0)),0) /ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate,

                             sum((isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0))/(1+isnull(a.sale_tax,b.sale_tax))) as not_tax_amt,
                             sum(A.avg_cost_amt/(1+isnull(a.purchase_tax,b.purchase_tax))) as not_tax_cost_amt,

                             isnull(sum(isnull(A.kb_amt2,0)),0) as kb_sale_amt
                        FROM t_da_jxc_daysum A with(nolock)   
	                         inner join t_bd_item_info  B with(nolock) on   A.item_no = B.item_no {0}  
                             inner join t_bd_branch_info C with(nolock) on A.branch_no = C.branch_no {1} 
                             left join t_bd_item_cls  D with(nolock) on   B.item_clsno = D.item_clsno 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                                {2}
                               and (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0 )
                        GROUP BY B.item_clsno,D.item_clsname";



            // One builder per slot, in the same order as the string.Format arguments.
            StringBuilder itemFilterSql = new StringBuilder();
            StringBuilder branchFilterSql = new StringBuilder();
            StringBuilder supplierFilterSql = new StringBuilder();
            // The text returned by GrantByClass, GrantByBrand and GrantByBranch is placed right
            // after an ON condition, so it must be empty or begin with its own AND for the SQL to
            // parse.
            string framentItem = GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            itemFilterSql.Append(framentItem);
            string framentItemBrand = GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            itemFilterSql.Append(framentItemBrand);
            // A key that is present with a blank or whitespace value adds no filter. The same test
            // in GetParams then adds no parameter, which keeps the two methods in step.
            if ((conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                itemFilterSql.Append(" AND B.item_clsno like @item_clsno");
            }
            if ((conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                itemFilterSql.Append(" AND B.item_brand like @item_brand ");
            }

            string fragmentBranch = GrantByBranch("C", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            branchFilterSql.Append(fragmentBranch);
            if ((conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                branchFilterSql.Append(" AND C.branch_no like @branch_no");
            }
            if ((conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())))
            {
                branchFilterSql.Append(" AND C.branch_clsno like @branch_area ");
            }
            //经营范围  
            if ((conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim())))
            {
                // Matched against A.main_sup in the WHERE slot. GetParams turns a bracketed value
                // into an exact match and any other value into a prefix match.
                supplierFilterSql.Append(" AND A.main_sup like @sup_no ");
            }
            //销售方式
            if ((conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())))
            {
                supplierFilterSql.Append(" AND A.item_sup_flag like @sale_way ");
            }

            if ((conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim())))
            {
                // Keeps branches whose first four characters of branch_no equal the branch_no of a
                // branch with the given trade_type. For example, branch 0101001 passes when branch
                // 0101 has that trade_type.
                branchFilterSql.Append(" AND LEFT(ISNULL(C.branch_no,''),4 ) in (select branch_no from t_bd_branch_info where trade_type=@trade_type)");
            }
            // string.Format calls ToString on each builder. Empty builders leave their slots
            // blank, which gives the unfiltered query.
            sqlString = string.Format(sqlString, itemFilterSql, branchFilterSql, supplierFilterSql);
            return sqlString;
        }
        /// <summary>
        /// Uses the output aliases of GetSqlString, so a column renamed there must be renamed here
        /// too. avg_rate is recomputed from the summed profit and summed sales rather than added
        /// up: rows at 20/100 and 30/100 give 50/200 = 0.25, not 0.5.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,
(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_rate,SUM(kb_sale_amt) AS kb_sale_amt,SUM(not_tax_amt) AS not_tax_amt,SUM(not_tax_cost_amt) AS not_tax_cost_amt";
        }
        /// <summary>
        /// Sorts by the class code, the first grouping column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();
            // Absent or blank dates fall back to these wide bounds, so the date test then keeps
            // every row.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // beginDate keeps any time part the input carries. The SQL compares a day's midnight
            // against it, so a begin of 10:00 on some day leaves that day out.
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
                    // DateTime.Now.Date is the server's local day. A past end date, or a missing
                    // time, gives 23:59:59 of that day. Since the SQL compares each day's midnight
                    // against the bound, that whole day is then kept.
                    if (DateTime.Compare(date, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                        endDate = d.Value.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
                }
            }
            listParams.Add(new SqlParameter("@endDate", endDate));
            #region

            if ((conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                // The trailing % turns the value into a prefix match: 01 matches branch 01 and
                // branch 0101.
                listParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if ((conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                listParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if ((conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim())))
            {
                string suppcustNo = conditions["sup_no"].ToObject<string>().Trim();
                // A value of the form [code]name is cut down to the code and matched without %.
                // For [S001]Fresh, IndexOf(']') is 5, so Substring(1, 4) gives S001.
                if (suppcustNo.IndexOf('[') == 0 && suppcustNo.Contains('[') && suppcustNo.Contains(']'))
                {
                    suppcustNo = suppcustNo.Substring(1, suppcustNo.IndexOf(']') - 1);
                    listParams.Add(new SqlParameter("@sup_no", suppcustNo));
                }
                else
                {
                    // Any other value, including one with ] but no leading [, becomes a prefix
                    // match.
                    listParams.Add(new SqlParameter("@sup_no", suppcustNo + "%"));
                }
            }
            if ((conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                listParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if ((conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim())))
            {
                listParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if ((conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim())))
            {
                listParams.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }
            if ((conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim())))
            {
                // Passed unchanged, because the SQL compares trade_type with = rather than LIKE.
                listParams.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            #endregion
            return listParams;
        }
    }
}
