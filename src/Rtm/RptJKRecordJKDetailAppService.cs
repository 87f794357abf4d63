/*
 * Builds the query and parameters for a report of approved t_rm_payin_master sheets. Each row
 * carries the sum of par_value × rate over that sheet's detail lines for one cashier. GetSqlString
 * adds a filter clause for each condition that is present and non-blank after trimming. GetParams
 * applies the same test to supply one SqlParameter for every placeholder those clauses name.
 * GetSumSqlString and GetDefaultSort give the base report class its total expression and its
 * ordering column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptJKRecordJKDetailAppService : BaseReportAppService<RptJKRecordJKDetailDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The GROUP BY includes casher_id, so a sheet whose detail lines name two cashiers
            // produces two rows. The {0} sits before GROUP BY, so filters remove detail rows
            // before they are summed. The literal must contain no other curly braces, because
            // string.Format parses the whole text.
            string sql = @" 
SELECT t_rm_payin_master.sheet_no,   
         t_rm_payin_master.trans_no,   
         t_rm_payin_master.branch_no, 
         branch_name = t_bd_branch_info.branch_name,
         sell_date=t_rm_payin_master.selldate,   
         t_rm_payin_master.oper_date,   
         t_rm_payin_master.payin_date,   
         t_rm_payin_master.oper_id,  
         casher_name =t_sys_operator.oper_name,
         t_rm_payin_detail.casher_id,   
         t_rm_payin_master.confirm_man,   
         t_rm_payin_master.work_date,   
         t_rm_payin_master.posid,
		   ISNULL(sum(t_rm_payin_detail.par_value*t_rm_payin_detail.rate),0) as payin_amount,
		    t_rm_payin_master.memo as sheet_memo
    FROM t_rm_payin_master
    INNER JOIN t_rm_payin_detail ON t_rm_payin_master.sheet_no = t_rm_payin_detail.sheet_no
    LEFT JOIN t_bd_branch_info ON t_bd_branch_info.branch_no=t_rm_payin_master.branch_no
    LEFT JOIN t_sys_operator ON t_sys_operator.oper_id= t_rm_payin_detail.casher_id    
    {0}
    GROUP BY t_rm_payin_master.sheet_no,   
             t_rm_payin_master.trans_no,   
             t_rm_payin_master.branch_no,   
             t_bd_branch_info.branch_name,
             t_rm_payin_master.selldate,   
             t_rm_payin_master.oper_date,   
             t_rm_payin_master.payin_date,   
             t_rm_payin_master.oper_id,   
             t_rm_payin_detail.casher_id,  
             t_sys_operator.oper_name, 
             t_rm_payin_master.confirm_man,   
             t_rm_payin_master.work_date,   
             t_rm_payin_master.posid,
             t_rm_payin_master.memo ";

            StringBuilder sb = new StringBuilder();
            // The approval test is always added, so sb is never empty and the WHERE 1=1 clause is
            // always emitted.
            sb.Append(" AND t_rm_payin_master.approve_flag = '1'");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_payin_master.selldate >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_payin_master.selldate <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends %, which makes this a prefix match: a branch_no of 01 matches
                // 0101 and 0199.
                sb.Append(" AND t_rm_payin_master.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("casher_no") && !string.IsNullOrEmpty(conditions["casher_no"].ToObject<string>().Trim()))
            {
                // This filters on the detail line's cashier, not on the master's oper_id, and it
                // narrows which lines are summed as well as which sheets appear.
                sb.Append(" AND t_rm_payin_detail.casher_id LIKE @casher_no");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // pay_way is an exact match; GetParams adds no wildcard to it.
                sb.Append(" AND t_rm_payin_detail.pay_way = @pay_way");
            }

            // The base class's branch-permission text is appended as-is after the user filters.
            string sGrantByBranch = GrantByBranch("t_rm_payin_master", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(sGrantByBranch);
            string strWhere = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string sqlString = string.Format(sql, strWhere);
            return sqlString;
        }
        protected override  string GetSumSqlString()
        {
            return "SUM(payin_amount) AS payin_amount";
        }
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        #region Param

        /// <summary>
        /// sql参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameter = new List<SqlParameter>();

            // This repeats the key test from GetSqlString; if the two drift apart, the query
            // references @beginDate without a value being supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This is the year-1900 floor used only when the conversion yields no value.
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) begin = beginDate.Value;
                parameter.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // This is the year-9999 default, kept only when the end date converts to no value.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    DateTime cEnd = endDate.Value;
                    // An end date of today or later, with a time given, is capped at that time.
                    // Any other end date is stretched to 23:59:59 of its own day, so a midnight
                    // end date still includes sales through that evening.
                    if (DateTime.Compare(cEnd, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end = time.Value;
                    }else
                    {
                        cEnd = endDate.Value;
                        cEnd = cEnd.AddHours(23);
                        cEnd = cEnd.AddMinutes(59);
                        end = cEnd.AddSeconds(59);
                    }
                }
                   
                parameter.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed input gets a trailing % to match the LIKE clause built in
                // GetSqlString.
                parameter.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("casher_no") && !string.IsNullOrEmpty(conditions["casher_no"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@casher_no", conditions["casher_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            return parameter;
        }
        #endregion
    }
}
