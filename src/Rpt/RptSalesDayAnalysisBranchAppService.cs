/*
 * Supplies the SQL text and parameters for a report of each branch's per-day sales in one month,
 * with amount, quantity and profit spread over 31 day columns. Two paths exist: a stored procedure
 * taking only @create_month, and an assembled query over RptSalesDayAnalysis grouped by branch.
 * For the assembled path, GetBranchSqlString produces a SELECT INTO #branch statement limited by
 * the operator's branch rights and an optional area filter, and the main query joins that table.
 * GetParams supplies every named parameter either statement can reference, so its condition checks
 * must match the ones that add placeholders.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月度班组经营统计表
    /// </summary>
    public class RptSalesDayAnalysisBranchAppService : BaseReportAppService<RptSalesDayAnalysisBranchDTO>
    {
        #region 调用存储过程方式
        /// <summary>
        /// The statement names exactly one parameter, which GetSPParams always supplies, so the two
        /// must keep the same name.
        /// </summary>
        protected override string GetSPSqlString()
        {
            return "exec sp_RptSalesDayAnalysis @create_month";
        }

        /// <summary>
        /// Reads the month from the query_time condition, not create_month as the assembled path
        /// does; when the key is missing or maps to a null reference, the current month is
        /// formatted as four-digit year, dash, two-digit month. No branch or rights arguments are
        /// passed on, so the procedure receives only the month.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            string createMonth = conditions.ContainsKey("query_time") && conditions["query_time"] != null ? conditions["query_time"].ToObject<string>() : DateTime.Now.ToString("yyyy-MM");
            sqlParams.Add(new SqlParameter("@create_month", createMonth));
            return sqlParams;
        }
        #endregion
        #region 自定义组装版

        /// <summary>
        /// Each day column of amount, quantity and profit is summed over all item rows of a branch,
        /// and branch_no and branch_name are exposed as group_no and group_name. The text goes
        /// through string.Format at the end, so any literal brace added to the SQL must be doubled.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sqlString = new StringBuilder();

            sqlString.Append(@"SELECT group_no=a.branch_no, group_name=d.branch_name,d.branch_clsno,d.branch_clsname,sum(amt_1)  as amt_1, sum(amt_2)  as amt_2, sum(amt_3)  as amt_3, sum(amt_4)  as amt_4, sum(amt_5)  as amt_5, sum(amt_6)  as amt_6, sum(amt_7)  as amt_7, sum(amt_8)  as amt_8,");
            sqlString.Append(@" sum(amt_9)  as amt_9, sum(amt_10) as amt_10,sum(amt_11) as amt_11,sum(amt_12) as amt_12,sum(amt_13) as amt_13,sum(amt_14) as amt_14,");
            sqlString.Append(@" sum(amt_15) as amt_15,sum(amt_16) as amt_16,sum(amt_17) as amt_17,sum(amt_18) as amt_18,sum(amt_19) as amt_19,sum(amt_20) as amt_20,sum(amt_21) as amt_21,sum(amt_22) as amt_22,");
            sqlString.Append(@" sum(amt_23) as amt_23,sum(amt_24) as amt_24,sum(amt_25) as amt_25,sum(amt_26) as amt_26,sum(amt_27) as amt_27,sum(amt_28) as amt_28,sum(amt_29) as amt_29,sum(amt_30) as amt_30,sum(amt_31) as amt_31,");
            sqlString.Append(@" sum(qty_1)  as qty_1, sum(qty_2)  as qty_2, sum(qty_3)  as qty_3, sum(qty_4)  as qty_4, sum(qty_5)  as qty_5, sum(qty_6)  as qty_6, sum(qty_7)  as qty_7, sum(qty_8)  as qty_8,");
            sqlString.Append(@" sum(qty_9)  as qty_9, sum(qty_10) as qty_10,sum(qty_11) as qty_11,sum(qty_12) as qty_12,sum(qty_13) as qty_13,sum(qty_14) as qty_14,");
            sqlString.Append(@" sum(qty_15) as qty_15,sum(qty_16) as qty_16,sum(qty_17) as qty_17,sum(qty_18) as qty_18,sum(qty_19) as qty_19,sum(qty_20) as qty_20,sum(qty_21) as qty_21,sum(qty_22) as qty_22,");
            sqlString.Append(@" sum(qty_23) as qty_23,sum(qty_24) as qty_24,sum(qty_25) as qty_25,sum(qty_26) as qty_26,sum(qty_27) as qty_27,sum(qty_28) as qty_28,sum(qty_29) as qty_29,sum(qty_30) as qty_30,sum(qty_31) as qty_31,");
            sqlString.Append(@" sum(prof_1)  as prof_1, sum(prof_2)  as prof_2,  sum(prof_3)  as prof_3,  sum(prof_4)  as prof_4,");
            sqlString.Append(@" sum(prof_5)  as prof_5,  sum(prof_6)  as prof_6,  sum(prof_7)  as prof_7,  sum(prof_8)  as prof_8,  sum(prof_9)  as prof_9,  sum(prof_10) as prof_10, ");
            sqlString.Append(@" sum(prof_11) as prof_11, sum(prof_12) as prof_12, sum(prof_13) as prof_13, sum(prof_14) as prof_14, sum(prof_15) as prof_15, sum(prof_16) as prof_16, ");
            sqlString.Append(@" sum(prof_17) as prof_17, sum(prof_18) as prof_18, sum(prof_19) as prof_19, sum(prof_20) as prof_20, ");
            sqlString.Append(@" sum(prof_21) as prof_21, sum(prof_22) as prof_22, sum(prof_23) as prof_23, sum(prof_24) as prof_24, ");
            sqlString.Append(@" sum(prof_25) as prof_25, sum(prof_26) as prof_26, sum(prof_27) as prof_27, sum(prof_28) as prof_28, sum(prof_29) as prof_29, sum(prof_30) as prof_30, sum(prof_31) as prof_31 ");

            // #branch must already exist in the same session; it is the temp table created by the
            // statement from GetBranchSqlString. Because this is an inner join, a sales row whose
            // branch is not in #branch is dropped.
            sqlString.Append(@"  FROM RptSalesDayAnalysis a inner join  #branch d on a.branch_no=d.branch_no left join t_bd_item_info c on a.item_no = c.item_no ");

            // Filled with the WHERE text, which also carries the GROUP BY, so new filters must be
            // appended to whereStr before the GROUP BY step.
            sqlString.Append(@"  {0} ");

            StringBuilder whereStr = new StringBuilder();

            if (conditions.ContainsKey("create_month") && !string.IsNullOrEmpty(conditions["create_month"].ToObject<string>().Trim()))
            {
                // Slashes in the stored oper_month become dashes before the comparison, so a month
                // stored with slashes matches the same month passed with dashes; the parameter is
                // compared exactly, without a wildcard.
                whereStr.Append(@" AND Replace(a.oper_month,'/','-')=@create_month");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the value, making this a prefix match: a condition of 01
                // selects branches 01, 0101, 0102 and so on.
                whereStr.Append(@" AND a.branch_no like @branch_no");
            }

            // The clause from GrantByBranch is appended as returned, with no separator, after the
            // explicit filters and before GROUP BY; it filters a.branch_no in addition to the
            // rights already applied when #branch was filled.
            string grantWhere = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereStr.Append(grantWhere);
            // Each non-aggregated column of the select list must appear here, or the query fails.
            whereStr.Append(@" GROUP BY a.branch_no, d.branch_name,d.branch_clsno,d.branch_clsname");
            string where = whereStr.Length > 0 ? string.Format("where 1=1 {0}", whereStr) : "";
            string sql = string.Format(sqlString.ToString(), where);
            return sql;
        }

        /// <summary>
        /// Builds the statement that fills #branch with the branches this operator may see; the
        /// inner join to t_bd_branch_area leaves out any branch whose branch_clsno has no area row.
        /// grantBranch_no is formatted into the SQL text rather than passed as a parameter: the
        /// header and single-branch cases use it as one value, and the area-login case uses it as a
        /// list inside IN.
        /// </summary>
        protected override string GetBranchSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            sql = @"SELECT branch_no, branch_name, a.branch_clsno, b.branch_clsname
                        INTO #branch
                        FROM t_bd_branch_info a 
                        INNER JOIN t_bd_branch_area b ON a.branch_clsno = b.branch_clsno {0};";
            StringBuilder whereStr = new StringBuilder();
            string grantBranch_no = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // For operator id 1001 none of the rights clauses below are added, so only branch_area
            // can narrow the result; without branch_area the statement has no WHERE.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {

                    // An empty grant adds 1=2 in each of the three cases, leaving #branch empty,
                    // so the main query's inner join returns no rows.
                    if (!string.IsNullOrEmpty(grantBranch_no))
                    {

                        // A header branch sees every branch whose first four characters match a
                        // branch_no headed by the grant, or the grant itself when its trade_type
                        // is 1; any other branch sees only the exact grant value.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereStr.AppendFormat(" AND  left(a.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch_no);
                        }
                        else
                        {
                            whereStr.AppendFormat(" AND a.branch_no={0}", grantBranch_no);
                        }
                    }
                    else
                        whereStr.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {

                    // Area login at 0000: branches are limited to the granted list, then any
                    // branch whose first four characters are a branch_no with trade_type 1 is
                    // removed.
                    if (!string.IsNullOrEmpty(grantBranch_no))
                    {
                        whereStr.AppendFormat(" AND a.branch_no IN({0})", grantBranch_no);
                        whereStr.Append(" AND  left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                        whereStr.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {

                    // Here grantBranch_no is only tested for emptiness and never put into the SQL.
                    // When SuperGrant_flag is true no restriction is added; otherwise a branch is
                    // excluded when its first four characters name a branch with a header other
                    // than 0000 or with trade_type 1.
                    if (!string.IsNullOrEmpty(grantBranch_no))
                    {
                        IOperGrantService operGrantService = new OperGrantService();
                        bool flag = operGrantService.SuperGrant_flag(currentOperId);
                        if (flag == false)
                        {
                            whereStr.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else
                        whereStr.Append(" AND 1=2");
                }
            }

            // Applied for every operator, including 1001, and a prefix match because GetParams
            // appends % to @branch_area.
            if (conditions.Keys.Contains("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                whereStr.Append(@" AND a.branch_clsno like @branch_area ");
            }

            string where = whereStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereStr.ToString()) : "";
            string branchSql = string.Format(sql, where);

            return branchSql;
        }
        /// <summary>
        /// The same 93 sums as the main select (31 days each of amt, qty and prof), without the
        /// branch columns; a day column added to or removed from one list needs the same change
        /// here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"  SUM(amt_1) AS amt_1,
                     SUM(amt_2) AS amt_2,
                     SUM(amt_3) AS amt_3,
                     SUM(amt_4) AS amt_4,
                     SUM(amt_5) AS amt_5,
                     SUM(amt_6) AS amt_6,
                     SUM(amt_7) AS amt_7,
                     SUM(amt_8) AS amt_8,
                     SUM(amt_9) AS amt_9,
                     SUM(amt_10) AS amt_10,
                     SUM(amt_11) AS amt_11,
                     SUM(amt_12) AS amt_12,
                     SUM(amt_13) AS amt_13,
                     SUM(amt_14) AS amt_14,
                     SUM(amt_15) AS amt_15,
                     SUM(amt_16) AS amt_16,
                     SUM(amt_17) AS amt_17,
                     SUM(amt_18) AS amt_18,
                     SUM(amt_19) AS amt_19,
                     SUM(amt_20) AS amt_20,
                     SUM(amt_21) AS amt_21,
                     SUM(amt_22) AS amt_22,
                     SUM(amt_23) AS amt_23,
                     SUM(amt_24) AS amt_24,
                     SUM(amt_25) AS amt_25,
                     SUM(amt_26) AS amt_26,
                     SUM(amt_27) AS amt_27,
                     SUM(amt_28) AS amt_28,
                     SUM(amt_29) AS amt_29,
                     SUM(amt_30) AS amt_30,
                     SUM(amt_31) AS amt_31,

                     SUM(qty_1) AS qty_1,
                     SUM(qty_2) AS qty_2,
                     SUM(qty_3) AS qty_3,
                     SUM(qty_4) AS qty_4,
                     SUM(qty_5) AS qty_5,
                     SUM(qty_6) AS qty_6,
                     SUM(qty_7) AS qty_7,
                     SUM(qty_8) AS qty_8,
                     SUM(qty_9) AS qty_9,
                     SUM(qty_10) AS qty_10,
                     SUM(qty_11) AS qty_11,
                     SUM(qty_12) AS qty_12,
                     SUM(qty_13) AS qty_13,
                     SUM(qty_14) AS qty_14,
                     SUM(qty_15) AS qty_15,
                     SUM(qty_16) AS qty_16,
                     SUM(qty_17) AS qty_17,
                     SUM(qty_18) AS qty_18,
                     SUM(qty_19) AS qty_19,
                     SUM(qty_20) AS qty_20,
                     SUM(qty_21) AS qty_21,
                     SUM(qty_22) AS qty_22,
                     SUM(qty_23) AS qty_23,
                     SUM(qty_24) AS qty_24,
                     SUM(qty_25) AS qty_25,
                     SUM(qty_26) AS qty_26,
                     SUM(qty_27) AS qty_27,
                     SUM(qty_28) AS qty_28,
                     SUM(qty_29) AS qty_29,
                     SUM(qty_30) AS qty_30,
                     SUM(qty_31) AS qty_31,

                     SUM(prof_1) AS prof_1,
                     SUM(prof_2) AS prof_2,
                     SUM(prof_3) AS prof_3,
                     SUM(prof_4) AS prof_4,
                     SUM(prof_5) AS prof_5,
                     SUM(prof_6) AS prof_6,
                     SUM(prof_7) AS prof_7,
                     SUM(prof_8) AS prof_8,
                     SUM(prof_9) AS prof_9,
                     SUM(prof_10) AS prof_10,
                     SUM(prof_11) AS prof_11,
                     SUM(prof_12) AS prof_12,
                     SUM(prof_13) AS prof_13,
                     SUM(prof_14) AS prof_14,
                     SUM(prof_15) AS prof_15,
                     SUM(prof_16) AS prof_16,
                     SUM(prof_17) AS prof_17,
                     SUM(prof_18) AS prof_18,
                     SUM(prof_19) AS prof_19,
                     SUM(prof_20) AS prof_20,
                     SUM(prof_21) AS prof_21,
                     SUM(prof_22) AS prof_22,
                     SUM(prof_23) AS prof_23,
                     SUM(prof_24) AS prof_24,
                     SUM(prof_25) AS prof_25,
                     SUM(prof_26) AS prof_26,
                     SUM(prof_27) AS prof_27,
                     SUM(prof_28) AS prof_28,
                     SUM(prof_29) AS prof_29,
                     SUM(prof_30) AS prof_30,
                     SUM(prof_31) AS prof_31
                     ";
        }
        /// <summary>
        /// Sorts on the group_no alias from GetSqlString, so renaming that alias requires changing
        /// this too.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "group_no asc";
        }

        /// <summary>
        /// Parameters for both the #branch statement and the main query; each is added under the
        /// same key check and trimming as its placeholder, so a value that is only whitespace adds
        /// neither. branch_no and branch_area get a trailing % for prefix matching, while
        /// create_month is passed as trimmed.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("create_month") && !string.IsNullOrEmpty(conditions["create_month"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@create_month", conditions["create_month"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return sqlParams;
        }
        #endregion
    }
}
