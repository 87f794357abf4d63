/*
 * Lists stored-value transactions one row at a time. The first SELECT returns '4' and '5' rows
 * from t_rm_vip_savelist with a label, the name from dbo.fn_get_vip_name, and an amount: real_amt
 * for '4', consum_amt for '5'. A UNION ALL block adds a separate gift row for each '4' row whose
 * consum_amt exceeds real_amt, carrying the difference. The same filter text fills {0} and {1}, so
 * both blocks see identical conditions. GetParams supplies the matching parameters; rows sort by
 * flow_id, and the summary sums sub_amt.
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
    // 储值消费总明细
    public class RptSaveAndPayDetailAppService : BaseReportAppService<RptSaveAndPayDetailDTO>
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
            sb.Append("SELECT flow_id,branch_no,dbo.fn_get_vip_name(card_id) as vip_name,");
            sb.Append("(case oper_type when '4' then '储值' when '5' then '消费' else ' ' end) as oper_type,");
			// A deposit counts real_amt here, and its excess appears as the gift row below. A
			// deposit with consum_amt 120 and real_amt 100 therefore yields two rows, 100 and 20.
			sb.Append("flow_no,(case oper_type when '4' then real_amt else consum_amt end ) as sub_amt");
            sb.Append(" FROM t_rm_vip_savelist  ");
            sb.Append(" where (oper_type='4' or oper_type='5') and oper_des<>'换卡转入余额' {0}");
			sb.Append(" union all SELECT flow_id,branch_no,dbo.fn_get_vip_name(card_id) as vip_name,");
			sb.Append("'赠送' as oper_type,");
			// A UNION ALL takes its column names from the first SELECT, so this amount is returned
			// as sub_amt.
			sb.Append("flow_no,(consum_amt-real_amt) as sub_mat");
			sb.Append(" FROM t_rm_vip_savelist  ");
			// The gift block keeps its own oper_type='4' test, so an oper_type filter of '5'
			// leaves it with no rows.
			sb.Append(" where oper_type='4' and consum_amt-real_amt>0 and oper_des<>'换卡转入余额' {1}");

			#region 特殊条件
			StringBuilder sbWhere = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The filters carry no table alias, which lets the same text work in both blocks
                // of the union.
                sbWhere.Append(" AND branch_no LIKE @branch_no");
            }
			if (conditions.Keys.Contains("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
			{
				// This matches the raw code, so the caller sends '4' or '5', not the label shown
				// in the result.
				sbWhere.Append(" AND oper_type = @oper_type");
			}
            // An operator other than the administrator sees only the branches granted to them.
            sbWhere.Append(GrantByBranch("t_rm_vip_savelist", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));


            #endregion
            var condition = sbWhere.Length > 0 ? sbWhere.ToString() : "";
            // The same condition is passed twice so that {0} and {1} get identical filters,
            // including the grant clause.
            var resultSql = string.Format(sb.ToString(), condition, condition);

            return resultSql;
        }

        /// <summary>
        /// Gets the sum SQL string.<br>
        /// 获取总数的SQL语句
        /// </summary>
        /// <returns>The sum SQL string.</returns>
        protected override string GetSumSqlString()
        {
            return "SUM(sub_amt) AS sub_amt";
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
                // The appended % makes branch_no a prefix match.
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

			if (conditions.Keys.Contains("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
			{
				pars.Add(new SqlParameter("@oper_type", conditions["oper_type"].ToObject<string>().Trim()));
			}

			return pars;
        }

        /// <summary>
        /// Gets the default sort.
        /// </summary>
        /// <returns>The default sort.</returns>
        protected override string GetDefaultSort()
        {
            return "flow_id";
        }
        #endregion
    }
}
