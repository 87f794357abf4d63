/*
 * Builds a per-card report of gift certificates from plans whose plan number starts with "BS". For
 * each card it gives the number of certificates issued, the number with status '3', and the number
 * with status '1' that have not yet expired. GetSqlString fills the template's two placeholders
 * with filter fragments built from the conditions dictionary. GetParams turns the same keys into
 * SQL parameters, so each @name written into the SQL has a matching parameter only while both
 * methods test the same key in the same way. The remaining overrides supply the default sort and
 * an empty sum expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipBSPlanWithoutPlanStatisticsAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptVipBSPlanWithoutPlanStatisticsDTO>
    {
        /// <summary>
        /// A filter is added only when its key is present and its trimmed string is non-empty; the
        /// operator, branch and area arguments are not used by this report.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder templateSql = new StringBuilder();
            templateSql.Append(" select        a.card_id ,");
            templateSql.Append("         b.card_no ,");
            templateSql.Append("         b.vip_name ,");
            // Per-card totals: count(1) counts every matching certificate, and the CASE sum counts
            // only status '3'. A card with 5 certificates, 2 of them with status '3', shows 5 and
            // 2.
            templateSql.Append("      count(1) as sent_cert_count ,");
            templateSql.Append("          sum(case a.status");
            templateSql.Append("                when '3' then 1");
            templateSql.Append("                else 0");
            templateSql.Append("              end) as used_cert_count ,");
            // Correlated on card_id. The unprefixed columns in {1} resolve to d, so the plan, date
            // and pay_branch filters restrict this count too. It counts only status '1'
            // certificates whose end_date is at or after the current time.
            templateSql.Append("          ( select  count(1)");
            templateSql.Append("            from    t_rm_gift_certificate d");
            templateSql.Append("           where   d.card_id = a.card_id");
            templateSql.Append("                   and d.end_date >= getdate()");
            templateSql.Append("                    and d.status = '1' {1}"); //left(plan_no,2)='BS'
            templateSql.Append("          ) as usable_cert_count");
            templateSql.Append("  from    dbo.t_rm_gift_certificate a");
            templateSql.Append("         left join dbo.t_rm_vip_info b on b.card_id = a.card_id");
            // string.Format at the end puts w into {0} and w2 into {1}, so any literal brace added
            // to this SQL must be doubled or the format call throws.
            templateSql.Append("  where   1 = 1 {0} "); //left(a.plan_no,2)='BS'
            templateSql.Append("  group by  a.card_id , b.card_no ,b.vip_name");

            // w filters the outer rows through aliases a and b. Its first condition is always
            // appended, so the outer query is always limited to BS plans.
            StringBuilder w = new StringBuilder();
            w.Append("  and left(a.plan_no,2)='BS' ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                w.Append(" and a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                w.Append(" and a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // card_id, card_no and card_type are tested on the vip_info alias b. Their
                // parameters carry a trailing %, which makes these prefix matches.
                w.Append(" and b.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                w.Append(" and b.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                w.Append(" and b.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("pay_branch") && !string.IsNullOrEmpty(conditions["pay_branch"].ToObject<string>().Trim()))
            {
                w.Append(" and a.pay_branch LIKE @pay_branch ");
            }

            // w2 repeats the plan, date and pay_branch conditions without aliases so they bind to
            // d inside the subquery. Card filters are left out because the subquery is already
            // tied to one card.
            StringBuilder w2 = new StringBuilder();
            w2.Append("  and left(plan_no,2)='BS' ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                w2.Append(" and oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                w2.Append(" and oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("pay_branch") && !string.IsNullOrEmpty(conditions["pay_branch"].ToObject<string>().Trim()))
            {
                w2.Append(" and pay_branch LIKE @pay_branch ");
            }

            return string.Format(templateSql.ToString(), w, w2);
        }

        /// <summary>
        /// Returns an empty string, so this report supplies no sum expression.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "card_id desc";
        }

        /// <summary>
        /// Must add a parameter for exactly the keys GetSqlString wrote into the SQL, using the
        /// same presence and blank checks. When time is given, it caps the end of a range that
        /// reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pl = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    bDate = beginDate.Value;
                //开始报表 的结束时间 为0
                pl.Add(new SqlParameter("@beginDate", bDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // If the end day is today or later and time is supplied, time becomes the upper
                // bound. An earlier day is stretched to its last second: day D becomes D 23:59:59,
                // so oper_date values during D still pass <= @endDate.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime eDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //结束报表 的结束时间 为23：59：59
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        eDate = time.Value;
                    }
                    else
                    {
                        var tmp = endDate.Value.AddHours(23).AddMinutes(59);
                        eDate = tmp.AddSeconds(59);
                    }
                }
                pl.Add(new SqlParameter("@endDate", eDate));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing %, so "80" becomes "80%" and matches card
                // numbers that start with 80.
                pl.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                pl.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_branch") && !string.IsNullOrEmpty(conditions["pay_branch"].ToObject<string>().Trim()))
            {
                pl.Add(new SqlParameter("@pay_branch", conditions["pay_branch"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                pl.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            return pl;
        }
    }
}
