/*
 * Builds the SQL, the parameters and the summary settings for a sales report that totals daily
 * sales per branch and item class, then trims subtotal rows from the result. GetSqlString
 * assembles one statement with two subqueries over t_rm_daysum: one grouped by branch and item
 * class, and one single-row grand total of sales amount that is joined to every grouped row to
 * compute its share. Both subqueries get the same joins, grant fragments and filters, and one
 * shared WHERE fills both {0} slots at the end. GetParams adds a parameter for each filter under
 * the same key-present-and-not-blank tests, so the two methods must change together. Query runs
 * the base query and can then drop rows marked as subtotals.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Supplies the report pieces the base class asks for; rows are grouped by branch_clsno then
    /// branch_no, the same order GetDefaultSort returns.
    /// </summary>
    public class RptSaleAnalysisClassNoGroupAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string para_one = _sysSetSrv.GetSystemValByVarId("TradeVersions", "1", true);

            StringBuilder sb = new StringBuilder();
            // sum_qty counts gifts (sale 10, returns 2, gifts 1 gives 9), while sum_amt is only
            // sale_amt minus ret_amt and leaves giv_amt out. amt_rate divides that net amount by
            // the grand total's gross sale_amt and is 0 when the total is 0 or null: sale 300 and
            // returns 50 against a total of 1000 gives 0.25. Inside, not_tax_amt removes each
            // item's sale_tax from its net amount before summing, so net 113 with sale_tax 0.13
            // gives 100, and tax_amt is the remaining 13.
            sb.Append(@"
                select         cls.branch_clsno,
                               cls.branch_clsname,
                               cls.branch_no,
	                           cls.branch_name,	                          
	                           cls.item_clsno,
                               cls.item_clsname,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.giv_qty,
	                           cls.giv_amt,             
                               cls.pre_amt,                  
                               (cls.sale_qty - cls.ret_qty + cls.giv_qty) as sum_qty,                               
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt,
                               cls.not_tax_amt,            --不含税金额 
	                           cls.tax_amt,                 --税额      
                               (case isnull(total.sale_amt,0) when 0 then 0 else isnull((cls.sale_amt - cls.ret_amt ),0)/total.sale_amt end) as amt_rate --占总金额比例                                                                                                                                                                     
                        FROM
                        ( SELECT
                               t_bd_branch_info.branch_clsno,
                               t_bd_branch_area.branch_clsname, 
                               t_rm_daysum.branch_no,
	                           t_bd_branch_info.branch_name,	                           
                               t_bd_item_cls.item_clsno,
	                           t_bd_item_cls.item_clsname,                              
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                            
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                           
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt,
                               isnull(sum((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0))),0) as not_tax_amt,
                               isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0)))),0) as tax_amt                                           
                          FROM t_rm_daysum  with(nolock)
                        ");

            // The item join supplies sale_tax, class and brand; as an inner join it drops daysum
            // rows whose item_no has no item record.
            sb.Append(" inner join t_bd_item_info  with(nolock) on t_rm_daysum.item_no = t_bd_item_info.item_no ");

            // Grant text is appended directly after the item join's ON condition, restricting by
            // t_bd_item_info.item_clsno and then item_brand.
            string grantSql = this.GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            sb.Append(grantSql);

            string grantSqlBrand = this.GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            sb.Append(grantSqlBrand);

            // Prefix match on item class; GetParams appends the trailing %. Being appended before
            // the branch join, this term belongs to the item join's condition.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            // Inner join drops rows whose branch is missing from t_bd_branch_info; the branch
            // filters below extend this join's condition.
            sb.Append(" inner join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no ");
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps rows whose first four characters of branch_no equal the branch_no of some
                // branch with the requested trade_type, passed as @trade_type.
                sb.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            // Left joins keep rows with no class or area record, giving null names. {0} is later
            // replaced by the WHERE text, and the GROUP BY lists every non-aggregated column of
            // the grouped select.
            sb.Append(@" left join t_bd_item_cls  with(nolock) on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno                            
                            left join t_bd_branch_area  with(nolock) on t_bd_branch_area.branch_clsno = t_bd_branch_info.branch_clsno
                            {0}
                               GROUP BY 
                                t_bd_branch_info.branch_clsno,
                                t_bd_branch_area.branch_clsname,
                                t_rm_daysum.branch_no,
                                t_bd_branch_info.branch_name,                                
                                t_bd_item_cls.item_clsno,
                                t_bd_item_cls.item_clsname
                        ) cls
                        left join (SELECT isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt                            
                          FROM t_rm_daysum ");
            // The total subquery repeats the same joins, grants and filters so that amt_rate's
            // denominator covers exactly the rows shown; changing one half without the other skews
            // the ratio.
            sb.Append(" inner join t_bd_item_info  with(nolock) on t_rm_daysum.item_no = t_bd_item_info.item_no ");

            grantSql = this.GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            sb.Append(grantSql);

            grantSqlBrand = this.GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            sb.Append(grantSqlBrand);

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            sb.Append(" inner join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no ");
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                sb.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            // Without GROUP BY the total subquery returns exactly one row, so joining on 1=1
            // attaches the same total to every grouped row.
            sb.Append(@" left join t_bd_item_cls  with(nolock) on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno                            
                            left join t_bd_branch_area  with(nolock) on t_bd_branch_area.branch_clsno = t_bd_branch_info.branch_clsno
                            {0} ) total on 1=1   ");
            // Conditions here refer to t_rm_daysum and go into the WHERE shared by both
            // subqueries.
            StringBuilder condWhere = new StringBuilder();

            // Both date bounds are inclusive, and either may be absent.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condWhere.Append(" AND t_rm_daysum.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condWhere.Append(" AND t_rm_daysum.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on branch number; GetParams appends the trailing %.
                condWhere.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            // Branch grant text joins the WHERE conditions; if it and every filter are empty,
            // where is "" and both {0} slots become empty.
            string grantSql2 = this.GrantByBranch("t_rm_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            condWhere.Append(grantSql2);
            string where = condWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", condWhere.ToString()) : "";
            // string.Format puts the same WHERE text into both {0} placeholders, filtering both
            // subqueries identically.
            string sql = string.Format(sb.ToString(), where);
            return sql;
        }

        /// <summary>
        /// Nine columns are summed here; not_tax_amt, tax_amt and amt_rate are not among them.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Holds the same nine columns as GetSumSqlString, so the two lists should be kept
            // matching.
            return new Dictionary<string, SumExpression>
            {
                { "sale_qty", new SumExpression("SUM(sale_qty)") },                 
                { "sale_amt", new SumExpression("SUM(sale_amt)") },                                  
                { "ret_qty", new SumExpression("SUM(ret_qty)") },                 
                { "ret_amt", new SumExpression("SUM(ret_amt)") },                   
                { "giv_qty", new SumExpression("SUM(giv_qty)") },                 
                { "giv_amt", new SumExpression("SUM(giv_amt)") } ,
                { "pre_amt", new SumExpression("SUM(pre_amt)") },                 
                { "sum_qty", new SumExpression("SUM(sum_qty)") },                 
                { "sum_amt", new SumExpression("SUM(sum_amt)") } 
            };
        }
        protected override List<string> GetGroupByFields()
        {
            return new List<string>() { "branch_clsno", "branch_no" };
        }

        protected override List<string> GetOrderByFields()
        {
            // Returns an empty list, adding no order-by fields of its own.
            List<string> resultList = new List<string>();
            return resultList;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            // Each parameter is added under the same test GetSqlString uses; SQL Server rejects a
            // statement that refers to a parameter not in this list.
            List<SqlParameter> paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates are passed as trimmed strings, leaving conversion to the database.
                paramList.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Appending % turns the value into a prefix match: "01" becomes "01%", matching
                // "0101" and "0102".
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The divOrganizationType condition is bound as @trade_type, the name the SQL
                // uses.
                paramList.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return paramList;
        }

        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }

        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex,
            int? pageSize, string sort, bool asc, Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            List<RptSaleAnalysisClassDTO> list = base.Query(mapping, pageIndex, pageSize, sort, asc,
                    conditions, currentOperId,
                    currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // A missing or null hasSum keeps subtotals; otherwise only the exact string "1" keeps
            // them, so "0" or "true" removes them.
            var hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;
            if (!hasSum)
            {
                // Rows whose branch_no or branch_clsno contains the subtotal marker 小计 are
                // removed; rows with nulls in these fields stay.
                list.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                list.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }
            return list;
        }
    }
}
