/*
 * Lists approved pay-in sheets broken down by cashier, payment method and memo, with each group's
 * amount summed as par_value times rate. GetSqlString builds the filtered and grouped query.
 * GetParams supplies a parameter for each condition key that is present and non-blank, using the
 * same test that adds a filter. The available filters are a sell-date range, branch and cashier
 * prefixes, an exact pay_way and an exact pay-in date.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptJKRecordJKPayWayDetailAppService : BaseReportAppService<RptJKRecordJKPayWayDetailDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Detail rows reach the payment list through an inner join limited to pay_flag 0, 1 or
            // 6, so rows for other methods are left out. Branch and operator are left joins, so
            // missing names come back null. payin_amount for par values 100 and 50 at rate 1 is
            // 150, and ISNULL turns an all-null sum into 0.
            string baseSql = @" 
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
		    t_rm_payin_detail.memo,
			t.pay_name
    FROM t_rm_payin_master
    INNER JOIN t_rm_payin_detail ON t_rm_payin_master.sheet_no = t_rm_payin_detail.sheet_no
    LEFT JOIN t_bd_branch_info ON t_bd_branch_info.branch_no=t_rm_payin_master.branch_no
    LEFT JOIN t_sys_operator ON t_sys_operator.oper_id= t_rm_payin_detail.casher_id 
    INNER JOIN ( SELECT  pay_name ,pay_way,jk_flag
                FROM   t_bd_payment_info
                WHERE  ( t_bd_payment_info.pay_flag IN ( '0', '1', '6' ))
              ) AS t ON t_rm_payin_detail.pay_way = t.pay_way    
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
             t_rm_payin_detail.memo,
			 t.pay_name  ";
            StringBuilder optionCondition = new StringBuilder();
            // approve_flag is appended first, so optionCondition is never empty and the WHERE 1=1
            // clause below is always emitted.
            optionCondition.Append(" AND t_rm_payin_master.approve_flag = '1'");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The range applies to selldate, not to payin_date.
                optionCondition.Append(" AND t_rm_payin_master.selldate >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                optionCondition.Append(" AND t_rm_payin_master.selldate <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                optionCondition.Append(" AND t_rm_payin_master.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("casher_no") && !string.IsNullOrEmpty(conditions["casher_no"].ToObject<string>().Trim()))
            {
                optionCondition.Append(" AND t_rm_payin_detail.casher_id LIKE @casher_no");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // pay_way is an exact match on the payment list's code, and GetParams adds no
                // wildcard for it.
                optionCondition.Append(" AND t.pay_way = @pay_way");
            }
            if (conditions.ContainsKey("pay_date") && !string.IsNullOrEmpty(conditions["pay_date"].ToObject<string>().Trim()))
            {
                // pay_date is compared with =, so the stored payin_date must equal the passed
                // DateTime, including any time part.
                optionCondition.Append(" AND t_rm_payin_master.payin_date = @pay_date");
            }
            // The branch-permission fragment from GrantByBranch is built against the master table
            // and placed after the user filters.
            string l_grantCondition = GrantByBranch("t_rm_payin_master", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            optionCondition.Append(l_grantCondition);
            string l_whereSql = optionCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", optionCondition.ToString()) : "";
            string l_sql = string.Format(baseSql, l_whereSql);
            return l_sql;
        }


        protected override string GetSumSqlString()
        {
            return @"SUM(payin_amount) AS payin_amount";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ls_params = new List<SqlParameter>();
            DateTime? l_dateTime;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin date is passed exactly as parsed. Keys that are absent or blank add no
                // parameter, which keeps each parameter paired with its filter.
                l_dateTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime l_beginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
                if (l_dateTime != null) l_beginDate = l_dateTime ?? new System.DateTime(1900, 1, 1, 0, 0, 0);
                ls_params.Add(new SqlParameter("@beginDate", l_beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                l_dateTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime l_endDate = new System.DateTime(9999, 1, 1, 0, 0, 0);
                if (l_dateTime != null)
                {
                    DateTime l_selectedDate = l_dateTime ?? new System.DateTime(9999, 1, 1, 0, 0, 0);
                    DateTime l_currentDateTime = DateTime.Now;
                    // If the end day is today or later and a time is given, that time is the
                    // cutoff. Otherwise the end becomes 23:59:59 of the chosen day.
                    if ((DateTime.Compare(l_selectedDate, l_currentDateTime.Date) >= 0) && time != null)
                    {
                        l_endDate = time ?? new System.DateTime(9999, 1, 1, 0, 0, 0);
                    }
                    else
                    {
                        l_endDate = l_dateTime.Value;
                        l_endDate = l_endDate.AddHours(23);
                        l_endDate = l_endDate.AddMinutes(59);
                        l_endDate = l_endDate.AddSeconds(59);
                    }
                }
                ls_params.Add(new SqlParameter("@endDate", l_endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch and cashier values get a trailing % for the prefix LIKE filters.
                ls_params.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("casher_no") && !string.IsNullOrEmpty(conditions["casher_no"].ToObject<string>().Trim()))
            {
                ls_params.Add(new SqlParameter("@casher_no", conditions["casher_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                ls_params.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pay_date") && !string.IsNullOrEmpty(conditions["pay_date"].ToObject<string>().Trim()))
            {
                // pay_date is passed as parsed, with no end-of-day stretch, because it feeds an
                // equality test rather than a range.
                l_dateTime = conditions["pay_date"].ToObject<DateTime?>();
                DateTime l_paydate = new System.DateTime(1900, 1, 1, 0, 0, 0);
                if (l_dateTime != null) l_paydate = l_dateTime ?? new System.DateTime(1900, 1, 1, 0, 0, 0);
                ls_params.Add(new SqlParameter("@pay_date", l_paydate));
            }
            return ls_params;
        }
    }
}
