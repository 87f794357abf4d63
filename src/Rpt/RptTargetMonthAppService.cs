/*
 * Builds the SQL for a monthly sales-target report. Each t_da_sell_aim row with flag 0 is joined
 * to its branch name and given month_sell2, which is so_amt plus pos_amt summed from
 * t_da_jxc_month for the same branch where oper_date equals the row's year_month. GetSqlString
 * fills the {0} placeholder with optional filters. GetParams adds @year_month under exactly the
 * same test that emits its filter, so the two must stay in step or the query will name a parameter
 * that was never declared. No summary expression is supplied, and rows are sorted by branch_no by
 * default.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    // 月度销售达成率
    public class RptTargetMonthAppService : BaseReportAppService<RptTargetMonthDTO>
    {
        #region implemented abstract members of BaseReportAppService

        /// <summary>
        /// Gets the SQL string.<br>
        /// 获取主语句
        /// </summary>
        /// <returns>The SQL string.</returns>
        /// <param name="conditions">Conditions.</param>
        /// <param name="currentOperId">Current operator identifier.</param>
        /// <param name="currentBranchNo">Current branch no.</param>
        /// <param name="currentBranchTradeType">Current branch trade type.</param>
        /// <param name="isAreaLogin">If set to <c>true</c> is area login.</param>
        /// <param name="currentAreaNo">Current area no.</param>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder(); 
            sb.Append("SELECT a.*, branch_name, ");
            // Correlated subquery: the inner isnull turns a missing so_amt or pos_amt into 0, and
            // the outer isnull makes a month with no t_da_jxc_month rows give 0.00 instead of
            // NULL.
            sb.Append(" isnull((Select sum(isnull(so_amt,0) + isnull(pos_amt,0) ) from t_da_jxc_month where oper_date = a.year_month and branch_no = a.branch_no),0.00) as month_sell2 ");
            sb.Append(" FROM t_da_sell_aim a LEFT JOIN t_bd_branch_info b ON a.branch_no=b.branch_no ");
            // {0} receives the AND fragments built below; when none apply, only flag=0 remains.
            sb.Append(" WHERE flag=0 {0}");
            StringBuilder sbWhere = new StringBuilder();
            // A blank or whitespace-only year_month adds no filter, so every month is returned;
            // GetParams uses the same test to decide whether @year_month exists.
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.year_month = @year_month"); 
            } 
            // The granted branch value is fetched up front, but it is only read when currentOperId
            // is not "1001".
            var branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                // A branch other than "0000" limits rows to those whose first four characters of
                // branch_no equal branchNo. An empty grant appends 1=2, which matches no row.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                            sbWhere.AppendFormat(" AND left(a.branch_no,4)={0}",branchNo);
                    }
                    else sbWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // An area login at "0000" uses branchNo as the contents of an IN list.
                        // Branch "0000" without area login gets no branch restriction at all.
                        sbWhere.AppendFormat(" AND left(a.branch_no,4) IN({0})",branchNo);
                    }
                    else sbWhere.Append(" AND 1=2");
                }
            }

            var condition = sbWhere.Length > 0 ? sbWhere.ToString() : "";
            // string.Format replaces {0}, so any literal brace added to the SQL text would have to
            // be doubled.
            var resultSql = string.Format(sb.ToString(), condition);

            return resultSql;
        }

        /// <summary>
        /// Gets the sum SQL string.<br>
        /// 获取总数的SQL语句
        /// </summary>
        /// <returns>The sum SQL string.</returns>
        protected override string GetSumSqlString()
        {
            // Returns no summary expression for this report, unlike the other reports, which list
            // SUM columns.
            return "";
        }

        /// <summary>
        /// Gets the default sort.
        /// </summary>
        /// <returns>The default sort.</returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Gets the pars.
        /// </summary>
        /// <returns>The pars.</returns>
        /// <param name="conditions">Conditions.</param>
        /// <param name="time">Time.</param>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pars = new List<SqlParameter>();
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                // The trimmed text is compared as a string with a.year_month, so it must use the
                // same format the table stores.
                pars.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            return pars;
        }
        #endregion
    }
}
