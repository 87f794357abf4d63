/*
 * Builds the stored-value card summary report, totalling LEP and LEV flows from t_rm_payflow per
 * operator and per first four characters of branch_no. GetSqlString places all filters into one
 * WHERE slot, including the same grant-based branch restriction the detail report uses. GetParams
 * supplies values under the same key tests, and GetSumSqlString gives the totals row over both
 * amount columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// AppService层  仅是对Domain层的一个包装，不建议增加业务逻辑operLogService
    /// 命名规范 实体类+AppService
    /// </summary>
    public class RptDibsSummaryAppService : BaseReportAppService<RptDibsSummaryDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // LEV amounts sum into pay_amount and LEP amounts into already_amount: flows of LEV
            // 100, LEV 50 and LEP 30 for one operator and branch give 150 and 30. Grouping by the
            // four-character branch prefix merges all branch codes that share it, and the branch
            // name is looked up for that prefix.
            string f_sqlString = @"  SELECT LEFT(t_rm_payflow.branch_no,4) branch_no ,
                                dbo.fn_get_branch_name(LEFT(t_rm_payflow.branch_no,4)) branch_name,
                                  t_rm_payflow.oper_id,
                                 t_sys_operator.oper_name,
                             SUM((case  pay_way when 'LEV' then pay_amount else 0 end)) as pay_amount,
                                SUM((case  pay_way when 'LEP' then pay_amount else 0 end)) as already_amount
                         FROM  t_rm_payflow 
                         left join t_rm_vip_info on t_rm_payflow.card_id=t_rm_vip_info.card_id
                         left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_vip_info.branch_no
                         LEFT JOIN dbo.t_sys_operator ON t_sys_operator.oper_id = t_rm_payflow.oper_id
                         {0}
                          group by t_rm_payflow.oper_id,LEFT(t_rm_payflow.branch_no,4) , t_sys_operator.oper_name
                          ";

                    StringBuilder sb = new StringBuilder();
                    // The pay_way filter is always added, so the WHERE 1=1 prefix is always
                    // emitted. Unlike the detail report, no sheet_no filter exists here.
                    sb.Append(" AND ( t_rm_payflow.pay_way in ( 'LEP','LEV')) ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_payflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_payflow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_payflow.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_payflow.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_vip_info.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_payflow.oper_id LIKE @oper_id");
            }

            // Branch limits skip operator "1001". Other logins at a branch other than "0000" need
            // a matching four-character prefix, and "0000" with area login needs a prefix in the
            // grant list. An empty grant gives 1=2, so no rows; the grant is inserted as SQL text.
            var condition = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(condition))
                        sb.Append(" AND left(t_rm_payflow.branch_no,4)=" + condition);
                    else
                        sb.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(condition))
                        sb.Append(" AND left(t_rm_payflow.branch_no,4) IN(" + condition + ")");
                    else
                        sb.Append(" AND 1=2");
                }
            }

            string where = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            // The WHERE text fills the single slot ahead of GROUP BY, so filters act on flows
            // before they are summed.
            string result = string.Format(f_sqlString, where);
            return result;
        }

        protected override string GetSumSqlString()
        {
            // Totals add the two grouped amount columns across all result rows.
            return "SUM(pay_amount) as pay_amount,SUM(already_amount) AS already_amount";
        }

        protected override string GetDefaultSort()
        {
            // Default order is by operator id.
            return "oper_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Date parameters are DateTime values, added only when the matching clause exists.
                // A null conversion keeps the far-past or far-future default.
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt != null)
                {
                    beginDate = (DateTime)dt;
                }
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt != null)
                {
                    DateTime selectDate = (DateTime)dt;
                    DateTime now = DateTime.Now;
                    // A caller time is used when the end day is today or later; otherwise the
                    // bound is 23:59:59 on the chosen day.
                    if (DateTime.Compare(selectDate, now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)dt).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                parameters.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("card_id") &&
                !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Filters become prefix patterns with a trailing %, matching the LIKE clauses
                // built in GetSqlString.
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("card_no") &&
                !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") &&
                !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
           
            if (conditions.ContainsKey("oper_id") &&
                !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

    }
}
