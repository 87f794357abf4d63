/*
 * Builds the SQL text and parameters for a sales report summed by top-level item class, read from
 * daily sales totals. GetBranchSqlString produces a statement that fills the temp table #branch
 * with the permitted stores. The main query from GetSqlString joins that table, so the branch
 * statement must run first on the same connection. GetSqlString groups daily rows by the first two
 * characters of the item class and joins a one-row grand total to compute each class's share.
 * GetParams supplies a value for every @ name the SQL fragments reference, under the same
 * conditions that add them.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleAnalysisBigClassTotalAppService : BaseReportAppService<RptSaleAnalysisBigClassTotalDTO>
    {
        /// <summary>
        /// Returns true on every call, whatever conditions are passed to the other overrides.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get { return true; }
        }

        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string tradeVersions = _sysSetSrv.GetSystemValByVarId("TradeVersions", "1", true);
            var sql = new System.Text.StringBuilder();
            // sum_qty includes gifts (sale − ret + giv), while sum_amt leaves gift amounts out
            // (sale − ret). amt_rate divides a class's net amount by the grand total's gross
            // sale_amt, with returns not deducted from the denominator; it is 0 when that total is
            // 0 or null. For example, a net 300 against a total sale of 1200 gives 0.25. Inside
            // the subquery, not_tax_amt removes tax from each row's net amount as
            // net/(1+sale_tax): a net 113 at rate 0.13 gives 100, and tax_amt is the remaining 13.
            sql.Append(@"
                select         cls.item_clsno,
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
                               c.item_clsno,
	                           c.item_clsname,                              
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                            
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                           
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt,
                               isnull(sum((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0))),0) as not_tax_amt,
                               isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0)))),0) as tax_amt                                          
                          FROM t_rm_daysum with(nolock) 
                        ");
            sql.Append(" inner join t_bd_item_info with(nolock) on t_rm_daysum.item_no = t_bd_item_info.item_no ");
            // The grant fragments are appended straight after the ON condition of the item join,
            // so whatever they return becomes part of that join clause.
            string Grant = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sql.Append(Grant);
            string brandGrant = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sql.Append(brandGrant);
            // Extra conditions are put on the join rather than in WHERE; the inner join drops
            // unmatched rows.
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sql.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            // An inner join, as in the total subquery, restricts the classes to the stores held in
            // #branch.
            sql.Append(" INNER JOIN #branch h ON h.branch_no = t_rm_daysum.branch_no ");
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sql.Append(" AND h.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType") && !String.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps only stores whose first four characters of branch_no equal the branch_no
                // of some branch with the requested trade type, passed as @trade_type.
                sql.Append(" AND LEFT(ISNULL(h.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            // Each item joins the class whose code is the first two characters of its own class
            // code, so "010203" rolls up under "01". Because this is a left join, items whose
            // prefix has no class row are grouped under a null class. {0} is the WHERE clause
            // filled in at the end.
            sql.Append(@" left join t_bd_item_cls c with(nolock) on c.item_clsno = LEFT(t_bd_item_info.item_clsno,2)
                            {0}
                               GROUP BY 
                               c.item_clsno,
	                           c.item_clsname                              
                        ) cls
                        left join   
                            (
                               SELECT	                         
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt                            
                               FROM t_rm_daysum with(nolock) ");
            // The grand-total subquery repeats the class subquery's joins, grants, conditions and
            // filter, so the share denominator covers exactly the same rows. It has no GROUP BY,
            // returns one row, and is attached to every class row by "on 1=1".
            sql.Append(" inner join t_bd_item_info with(nolock) on t_rm_daysum.item_no = t_bd_item_info.item_no ");
            Grant = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sql.Append(Grant);
            brandGrant = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sql.Append(brandGrant);
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sql.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            sql.Append(" INNER JOIN #branch h ON h.branch_no = t_rm_daysum.branch_no ");
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sql.Append(" AND h.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("divOrganizationType") && !String.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                sql.Append(" AND LEFT(ISNULL(h.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            sql.Append(@" left join t_bd_item_cls c with(nolock) on c.item_clsno = LEFT(t_bd_item_info.item_clsno,2)
                             {0} ) total on 1=1   ");
            // 条件筛选
            System.Text.StringBuilder filter = new System.Text.StringBuilder();

            #region 根据传入的参数添加查询条件
            // Date and store filters go into the shared {0} slot, so both subqueries are
            // restricted identically. The date range is inclusive at both ends.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_rm_daysum.oper_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_rm_daysum.oper_date <= @endDate");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_rm_daysum.branch_no LIKE @branch_no ");
            }
            #endregion

            #region 占比率
            // Rewrites a percentage in the amt_rate filter into the fraction the query stores. It
            // takes the text after "amt_rate" between the first quote and the first '%'. For
            // amt_rate>'25%' that text is "25", which becomes 0.25, giving amt_rate>'0.25'. The
            // result is written back into the conditions dictionary the caller passed in, and the
            // filter text is not added to this SQL. The quote must come before the '%' that
            // follows amt_rate, or the computed length is negative and Substring throws.
            if (conditions.ContainsKey("filter") &&
               !String.IsNullOrEmpty(conditions["filter"].ToObject<string>().Trim()))
            {
                string filter_con = conditions["filter"].ToObject<string>();
                if (filter_con.Contains("%") && filter_con.Contains("amt_rate"))
                {
                    var rate = filter_con.Substring(filter_con.IndexOf("amt_rate"));
                    var start = rate.IndexOf("'") + 1;
                    var end = rate.IndexOf("%");
                    var length = end - start;
                    var rate_str = rate.Substring(start, length);
                    var rate2 = Convert.ToDouble(rate_str) / 100;
                    conditions["filter"] = filter_con.Replace(rate_str + "%", rate2.ToString());

                }
            }
            #endregion
            // filter的处理
            string filter_str = filter.Length > 0 ? string.Format(" WHERE 1=1 {0}", filter.ToString()) : "";
            // Both {0} placeholders receive the same text. With no date or store conditions that
            // text is empty, and neither subquery gets a WHERE clause. The template holds no other
            // braces, which string.Format would otherwise read as placeholders.
            string query = string.Format(sql.ToString(), filter_str);
            return query;
        }

        /// <summary>
        /// Selects the permitted stores into #branch. The left join to t_bd_branch_area keeps
        /// stores without an area row, giving them a null area name. The store-class filter and the
        /// GrantByBranch fragment on alias a share one WHERE 1=1, which is omitted when both are
        /// empty.
        /// </summary>
        protected override string GetBranchSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string selectBranchNoSql = "";
            selectBranchNoSql = @"SELECT branch_no, branch_name, a.branch_clsno, b.branch_clsname
                        INTO #branch
                        FROM t_bd_branch_info a 
                        left JOIN t_bd_branch_area b ON a.branch_clsno = b.branch_clsno {0};";
            var filter = new System.Text.StringBuilder();
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                filter.Append(" AND a.branch_clsno LIKE @branch_clsno");
            }
            string Grant = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            filter.Append(Grant);
            string filter_str = filter.Length > 0 ? string.Format(" WHERE 1=1 {0}", filter.ToString()) : "";
            string branchQuery = string.Format(selectBranchNoSql, filter_str);
            return branchQuery;
        }

        /// <summary>
        /// Lists the totals as SUM expressions over the result's column names; not_tax_amt, tax_amt
        /// and amt_rate are not among them.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !String.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return paramList;
        }

        /// <summary>
        /// Returns item_clsno, a column of the main query's result.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
    }
}
