/*
 * Builds the gift certificate report for plans whose number starts with BS, with one row per plan
 * and member card and counts of certificates sent, used and still usable. GetSqlString assembles a
 * grouped query with two placeholders: one for the outer WHERE clause and one for the filter
 * inside the usable-count subquery. GetParams supplies a value for every @name those clauses use.
 * Both methods add a clause or parameter only when the key is present and non-blank after Trim, so
 * keep the two in step when adding a filter. GetParams appends a percent sign to each text filter,
 * so these filters match by prefix.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipBSPlanWithPlanStatisticsAppService : BaseReportAppService<RptVipBSPlanWithPlanStatisticsDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder l_sb = new StringBuilder();

            l_sb.Append("  select  a.plan_no , ");
            l_sb.Append("          c.plan_name ,");
            l_sb.Append("         a.card_id ,");
            l_sb.Append("         b.card_no ,");
            l_sb.Append("         b.vip_name ,");
            // count(1) counts every certificate row in the group, and the CASE sum counts only
            // rows with status '3'. A card holding five certificates of a plan, two with status
            // '3', shows 5 and 2.
            l_sb.Append("      count(1) as sent_cert_count ,");
            l_sb.Append("          sum(case a.status");
            l_sb.Append("                when '3' then 1");
            l_sb.Append("                else 0");
            l_sb.Append("              end) as used_cert_count ,");
            // This subquery matches the outer row on plan_no only. It then requires end_date not
            // before the current server time and status '1', and applies the {1} filters. Its
            // unqualified columns resolve to d, the nearest table in scope.
            l_sb.Append("          ( select  count(1)");
            l_sb.Append("            from    t_rm_gift_certificate d");
            l_sb.Append("           where   d.plan_no = a.plan_no");
            l_sb.Append("                   and d.end_date >= getdate()");
            l_sb.Append("                    and d.status = '1' {1}");
            l_sb.Append("          ) as usable_cert_count");
            l_sb.Append("  from    dbo.t_rm_gift_certificate a");
            // Left joins keep certificates with no matching card or plan row; card_no, vip_name
            // and plan_name are then NULL, but the row is still grouped and counted.
            l_sb.Append("         left join dbo.t_rm_vip_info b on b.card_id = a.card_id");
            l_sb.Append("          left join dbo.t_vip_bs_plan_master c on c.plan_no = a.plan_no");
            // The template goes through string.Format, so any literal brace added to it must be
            // doubled.
            l_sb.Append("  where   1 = 1 {0} ");
            l_sb.Append("  group by a.plan_no ,c.plan_name , a.card_id , b.card_no ,b.vip_name");

            StringBuilder l_where = new StringBuilder();

            // This clause is appended unconditionally, so plans outside the BS prefix are never
            // reported and {0} is never empty.
            l_where.Append("  and left(a.plan_no,2)='BS' ");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                l_where.Append(" and a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                l_where.Append(" and a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                l_where.Append(" and b.card_id LIKE @card_id ");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                l_where.Append(" and b.card_no LIKE @card_no ");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                l_where.Append(" and c.plan_no LIKE @plan_no ");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // The value ALL leaves card type unfiltered here, while GetParams still adds
                // @card_type.
                if (conditions["card_type"].ToObject<string>().Trim() != "ALL")
                {
                    l_where.Append(" and b.card_type LIKE @card_type ");
                }
            }
            if (conditions.ContainsKey("pay_branch") && !string.IsNullOrEmpty(conditions["pay_branch"].ToObject<string>().Trim()))
            {
                l_where.Append(" and a.pay_branch LIKE @pay_branch ");
            }

            // Only the date, card_id and pay_branch filters are repeated here, without table
            // aliases, so they narrow the certificates counted in the subquery.
            StringBuilder l_where2 = new StringBuilder(); //使用的公用子条件
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                l_where2.Append(" and oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                l_where2.Append(" and oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                l_where2.Append(" and card_id LIKE @card_id ");
            }
            if (conditions.ContainsKey("pay_branch") && !string.IsNullOrEmpty(conditions["pay_branch"].ToObject<string>().Trim()))
            {
                l_where2.Append(" and pay_branch LIKE @pay_branch ");
            }

            // {0} receives the outer filters and {1} the subquery filters; string.Format calls
            // ToString on each StringBuilder.
            return string.Format(l_sb.ToString(), l_where, l_where2);

        }

        protected override string GetSumSqlString()
        {
            // No summary query text is supplied for this report.
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "plan_no desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If ToObject yields null, the bound falls back to the early fallback date, which
                // leaves the start effectively open.
                DateTime? l_date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime l_begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (l_date.HasValue)
                    l_begin = l_date.Value;
                paramList.Add(new SqlParameter("@beginDate", l_begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? l_date = conditions["endDate"].ToObject<DateTime?>();
                DateTime l_end = new DateTime(9999, 1, 1, 0, 0, 0);
                // An end date of today or later, with time passed, ends exactly at time. An
                // earlier day ends at its 23:59:59, so choosing yesterday covers all of yesterday.
                // A null parse keeps the far-future fallback.
                if (l_date.HasValue)
                {
                    if (l_date.Value >= DateTime.Now.Date && time.HasValue)
                        l_end = time.Value;
                    else
                        l_end = l_date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paramList.Add(new SqlParameter("@endDate", l_end));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // The value is trimmed and given a trailing percent sign, so card_no 8801 matches
                // every card number that starts with 8801.
                paramList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_branch") && !string.IsNullOrEmpty(conditions["pay_branch"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@pay_branch", conditions["pay_branch"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            return paramList;
        }

    }
}
