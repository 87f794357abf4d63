/*
 * Builds a per-branch summary of stored-value activity from t_rm_vip_savelist joined to branch
 * info. Rows with oper_type '4' add to save_amt and rows with '5' add to pay_amt. sub_amt is their
 * difference, and gif_amt totals consum_amt minus real_amt on '4' rows. Rows with db_flag '-1'
 * count negated, and rows whose oper_des equals one fixed text are excluded. GetSqlString fills
 * {0} with optional filters plus the text from GrantByBranch, and GetParams adds the matching
 * parameters under identical tests.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    // 储值消费总助
    public class RptSaveAndPayAppService : BaseReportAppService<RptSaveAndPayDTO>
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
            // Example: a '4' row with consum_amt 120 and real_amt 100 adds 120 to save_amt and
            // sub_amt and 20 to gif_amt. With db_flag '-1', the same row adds -120 to both and 0
            // to gif_amt. trade_type codes are turned into labels, and any code not listed gets
            // the final else label.
            var sql = @"
            SELECT b.branch_no,dbo.fn_get_branch_name(b.branch_no) as branch_name,
            (case a.trade_type when '0' then '总部' when '3' then '自营店' when '8' then '加盟店' when '2' then '配送仓库' else '仓库' end) as trade_type,
            sum(case oper_type when '4' then (case db_flag when '-1' then -1*b.consum_amt else b.consum_amt  end) else 0 end) as save_amt,sum(case oper_type when '5' then (case db_flag when '-1' then -1*b.consum_amt else b.consum_amt  end) else 0 end) as pay_amt,
            sum((case oper_type when '4' then (case db_flag when '-1' then -1*b.consum_amt else b.consum_amt  end) else 0 end)-(case oper_type when '5' then (case db_flag when '-1' then -1*b.consum_amt else b.consum_amt  end)  else 0 end)) as sub_amt,
             sum(case oper_type when '4' then (case db_flag when '-1' then 0 else b.consum_amt-b.real_amt end) else 0 end) as gif_amt
             FROM t_bd_branch_info a, t_rm_vip_savelist b
             where (a.branch_no = b.branch_no) and (b.oper_type='4' or b.oper_type='5') and oper_des<>'换卡转入余额'
             {0} group by b.branch_no,a.trade_type";

            #region 特殊条件
            StringBuilder sbWhere = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive. GetParams pushes the end bound to 23:59:59 of
                // the chosen day, or to the time passed in.
                sbWhere.Append(" AND b.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The % appended in GetParams makes this a prefix match on the branch code.
                sbWhere.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {

                // This compares the raw code in a.trade_type, not the label the SELECT returns, so
                // the caller must send a code.
                sbWhere.Append(" AND a.trade_type = @trade_type");
            }
            // An operator other than the administrator sees only the branches granted to them.
            sbWhere.Append(GrantByBranch("b", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));


            #endregion
            var condition = sbWhere.Length > 0 ? sbWhere.ToString() : "";
            // The filters land before GROUP BY, so they remove rows before the sums are taken.
            var resultSql = string.Format(sql, condition);

            return resultSql;
        }

        /// <summary>
        /// Gets the sum SQL string.<br>
        /// 获取总数的SQL语句
        /// </summary>
        /// <returns>The sum SQL string.</returns>
        protected override string GetSumSqlString()
        {
            // The summary row reuses the column aliases of the main query, so the aliases must
            // stay in step with it.
            return @"SUM(save_amt) AS save_amt,SUM(pay_amt) AS pay_amt,
                     SUM(gif_amt) AS gif_amt,SUM(sub_amt) AS sub_amt";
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
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var nbeginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDate = new DateTime(1900, 01, 01, 0, 0, 0);
                if (nbeginDate != null)
                    beginDate = (DateTime)nbeginDate;
                pars.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var nendDate = conditions["endDate"].ToObject<DateTime?>();
                var endDate = new DateTime(9999, 01, 01, 0, 0, 0);
                if (nendDate != null)
                {
                    // An end date of today or later, with time given, uses time. Otherwise the
                    // chosen day runs through 23:59:59.
                    if (DateTime.Compare((DateTime)nendDate, DateTime.Now.Date) >= 0 && time != null)
                        endDate = (DateTime)time;
                    else endDate = ((DateTime)nendDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                pars.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % gives the prefix match used by the LIKE filter.
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@trade_type", conditions["trade_type"].ToObject<string>().Trim()));
            }


            return pars;
        }

        /// <summary>
        /// Gets the default sort.
        /// </summary>
        /// <returns>The default sort.</returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        #endregion
    }
}
