/*
 * Lists repurchases made after a VIP communication-plan talk. It takes each plan member whose talk
 * was recorded in an approved talk flow and finds that member's sales on or after the talk date,
 * with branch, salesman, sale total and any gift certificate. GetParams adds a parameter only for
 * each condition that is filled in, and GetSqlString appends the matching filter under the same
 * test. The two must change together, or the query will reference a parameter that was never
 * added. Rows are sorted by card_id by default.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipCommunicatePlanRepurchaseAnalysisAppService : BaseReportAppService<RptVipCommunicatePlanRepurchaseAnalysisDTO>
    {
        /// <summary>
        /// Unlike the stored-procedure reports, nothing is sent for an absent or blank condition;
        /// no DBNull placeholders are added.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> myParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This default applies only when beginDate is present but converts to null.
                DateTime from = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    from = (DateTime)beginDate;
                myParams.Add(new SqlParameter("@beginDate", from));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dateTo = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // A present end date of today or later becomes the request's time when one is
                    // given, and an earlier one runs to 23:59:59 of that day. If the end date
                    // converts to null, the year-9999 default is sent.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        dateTo = (DateTime)time;
                    }
                    else
                    {
                        dateTo = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                myParams.Add(new SqlParameter("@endDate", dateTo));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is trimmed and given a trailing % for a LIKE prefix match, so " 0101 "
                // becomes "0101%" and matches every branch number starting with 0101. Salesman and
                // plan numbers below follow the same rule.
                myParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrEmpty(conditions["saleId"].ToObject<string>().Trim()))
            {
                myParams.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("planNo") && !string.IsNullOrEmpty(conditions["planNo"].ToObject<string>().Trim()))
            {
                myParams.Add(new SqlParameter("@plan_no", conditions["planNo"].ToObject<string>().Trim() + "%"));
            }
            return myParams;
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, Boolean isAreaLogin, string currentAreaNo)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" select ");
            strSql.Append("     t.plan_no, ");
            strSql.Append("     t.talk_content, ");
            strSql.Append("     t.card_id, ");
            strSql.Append("     t.vip_name, ");
            strSql.Append("     t.mobile, ");
            strSql.Append("     t.baby_birthday, ");
            strSql.Append("     t.sale_id, ");
            strSql.Append("     t.sale_name, ");
            strSql.Append("     t.talk_date, ");
            // Sale branches are cut to their first four characters, and the branch name is joined
            // on that prefix, so each sale is reported under its four-character branch.
            strSql.Append("     left(s.branch_no,4) as re_branch_no, ");
            strSql.Append("     b.branch_name as re_branch_name, ");
            strSql.Append("     s.flow_no as re_flow_no, ");
            strSql.Append("     s.oper_date as re_oper_date, ");
            strSql.Append("     s.sale_man as re_sale_id, ");
            // Salesman code '9999' gets a fixed label. Any other code takes the first name found
            // for that salesman at the sale's own branch or under 'ALL'.
            strSql.Append("     (case s.sale_man when '9999' then '默认营销员' else ");
            strSql.Append("         (select top 1 b.sale_name from t_rm_saleman b where b.sale_id = s.sale_man and (b.branch_no = s.branch_no or b.branch_no = 'ALL') ) ");
            strSql.Append("     end) as re_sale_name, ");
            // Sale money is summed per group of the group-by below, giving 0 when the group has no
            // amounts.
            strSql.Append("     isnull(sum(s.sale_money),0) as re_sale_amt, ");
            strSql.Append("     g.giftcert_no ");
            strSql.Append(" from t_rm_saleflow s ");
            strSql.Append(" left join t_bd_branch_info b on left(s.branch_no,4) = b.branch_no ");
            // A flow with several gift certificates yields one row per certificate, because
            // giftcert_no is part of the grouping.
            strSql.Append(" left join t_rm_gift_certificate g on s.flow_no = g.flow_no ");
            strSql.Append(" left join ( ");
            strSql.Append("     select distinct ");
            strSql.Append("         t_vip_gt_plan_master.plan_no, ");
            strSql.Append("         t_vip_gt_plan_master.talk_content, ");
            strSql.Append("         t_vip_gt_plan_detail.card_id, ");
            strSql.Append("         t_rm_vip_info.vip_name, ");
            strSql.Append("         t_rm_vip_info.mobile, ");
            strSql.Append("         t_rm_vip_info_spec_mombaby.baby_birthday, ");
            strSql.Append("         t_rm_vip_info.sale_id, ");
            strSql.Append("         t_rm_saleman.sale_name, ");
            strSql.Append("         t1.talk_date ");
            strSql.Append("     from t_vip_gt_plan_detail ");
            strSql.Append("     left join t_rm_vip_info on t_vip_gt_plan_detail.card_id = t_rm_vip_info.card_id ");
            strSql.Append("     left join t_rm_vip_info_spec_mombaby on t_rm_vip_info.card_id =t_rm_vip_info_spec_mombaby.card_id ");
            strSql.Append("     left join ( ");
            // This subquery keeps talk details with status '2' whose master's approve_flag is not
            // '0'. The optional date bounds filter on the talk master's oper_date, not on the sale
            // date.
            strSql.Append("         select a.plan_no,b.talk_date,a.sale_id,b.card_id,b.talk_status,a.approve_flag ");
            strSql.Append("         from t_vip_ta_flow_master a, t_vip_ta_flow_detail b ");
            strSql.Append("         where a.sheet_no = b.sheet_no and a.approve_flag <> '0' and b.talk_status='2' ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strSql.Append("         and a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strSql.Append("         and a.oper_date <= @endDate ");
            }
            // A talk counts only when it was recorded under the member's own salesman
            // (t_rm_vip_info.sale_id) for that card.
            strSql.Append("     ) t1 on t_rm_vip_info.sale_id = t1.sale_id and t_rm_vip_info.card_id = t1.card_id ");
            // The inner join drops plan members without a qualifying talk. The where clause then
            // ties the member's plan detail to the plan of that talk.
            strSql.Append("     inner join t_vip_gt_plan_master on t_vip_gt_plan_master.plan_no = t1.plan_no ");
            strSql.Append("     left join t_rm_saleman on t_rm_saleman.sale_id = t_rm_vip_info.sale_id ");
            strSql.Append("     where t_vip_gt_plan_detail.plan_no = t_vip_gt_plan_master.plan_no ");
            strSql.Append(" ) t on t.card_id =s.card_id ");
            // Sales without a card are excluded. The comparison with t.talk_date is never true for
            // sales with no matching plan member, so those rows are dropped too and the left join
            // acts as an inner join.
            strSql.Append(" where isnull(s.card_id,'') <> '' and s.oper_date >= t.talk_date ");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each filter here is appended under the same test that GetParams uses to add its
                // parameter.
                strSql.Append(" and s.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrEmpty(conditions["saleId"].ToObject<string>().Trim()))
            {
                strSql.Append(" and t.sale_id like @sale_id ");
            }
            if (conditions.ContainsKey("planNo") && !string.IsNullOrEmpty(conditions["planNo"].ToObject<string>().Trim()))
            {
                strSql.Append(" and t.plan_no like @plan_no ");
            }
            // The grouping yields one row per sale flow, plan member, talk and gift certificate.
            // s.branch_no is grouped in full even though only its first four characters are shown.
            strSql.Append(" group by ");
            strSql.Append("     t.plan_no, t.talk_content, t.card_id, t.vip_name, t.mobile, t.baby_birthday, t.sale_id, t.sale_name, t.talk_date, ");
            strSql.Append("     s.flow_no, s.branch_no, b.branch_name, s.sale_man, s.oper_date, g.giftcert_no ");
            return strSql.ToString();
        }

        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }
    }

    /// <summary>
    /// Properties carry the select's column names. The re_* fields describe the repurchase sale,
    /// and the rest describe the plan member and the talk.
    /// </summary>
    public class RptVipCommunicatePlanRepurchaseAnalysisDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string vip_name { get; set; }
        public string mobile { get; set; }
        public DateTime? baby_birthday { get; set; }
        public string plan_no { get; set; }
        public string talk_content { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public DateTime? talk_date { get; set; }
        public string re_branch_no { get; set; }
        public string re_branch_name { get; set; }
        public string re_flow_no { get; set; }
        public DateTime? re_oper_date { get; set; }
        public string re_sale_id { get; set; }
        public string re_sale_name { get; set; }
        public decimal re_sale_amt { get; set; }
        public string giftcert_no { get; set; }
    }
}
