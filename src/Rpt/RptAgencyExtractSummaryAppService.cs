/*
 * Builds a commission summary with one row per agency: GetSqlString nests three queries and
 * appends the same optional filters as the per-class report, and GetParams supplies the parameters
 * those filters and the commission expressions use. Commission is each booking's net sale amount
 * times the rate chosen by @type, plus the booking's head count times @person_price. Both methods
 * use the same non-blank test for each condition, so every filter in the SQL has its parameter.
 * @type, @extract_rate and @person_price are always added because the SELECT uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 旅行社返佣合计表
    /// </summary>
    public class RptAgencyExtractSummaryAppService : BaseReportAppService< RptAgencyExtractSummaryDTO>
    {
        /// <summary>
        /// Agency totals are built in three levels. The inner query gives one row per booking and
        /// rate group, the middle one adds per-head fees per agency and booking, and the outer
        /// one sums everything per agency.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // person_num is grouped per booking in the middle level, so a booking split over several
            // rate groups counts its head count and per-head fee once, while each booking of an
            // agency is counted on its own.
            string sql = @"select agency_no,agency_name,contact_person,phone,sum(sale_amt) as sale_amt,sum(sale_extract_amt) as sale_extract_amt,
sum(person_num) as person_num,sum(person_price) as person_price,sum(person_extract_amt) as person_extract_amt,sum(all_extract_amt) as all_extract_amt 
from(
select agency_no,agency_name,contact_person,phone,sum(sale_amt) as sale_amt,sum(sale_extract_amt) as sale_extract_amt,
person_num,@person_price as person_price,person_num*@person_price as person_extract_amt,sum(sale_extract_amt)+person_num*@person_price as all_extract_amt 
from (
select distinct s.record_no,s.agency_no,a.agency_name,isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0) as sale_amt,s.person_num,
a.contact_person,a.phone, 
isnull((case @type when '0' then isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0)*(case when d.cls_rate is null then (select (case when d1.cls_rate is null then 0 else d1.cls_rate end) from t_rm_travelagency_deductset d1 where d1.agency_no = s.agency_no and d1.branch_no = s.branch_no and d1.item_clsno = 'ALL') else d.cls_rate end) when '1' then isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0)*acls.return_rate else isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0)*@extract_rate end),0) as sale_extract_amt 
--(sum(s.person_num)*@person_price) as person_extract_amt,
--person_price=@person_price,
--all_extract_amt=isnull((case @type when '0' then isnull(sum(sf.sale_money),0)*d.cls_rate when '1' then isnull(sum(sf.sale_money),0)*acls.return_rate else isnull(sum(sf.sale_money),0)*@extract_rate end),0)+(sum(s.person_num)*@person_price) 
from t_rm_record_sheet s 
left join t_bd_travel_agency a on a.agency_no = s.agency_no
left join (select distinct record_no, flow_no from t_rm_payflow) p on p.record_no = s.record_no
left join t_rm_saleflow sf on sf.flow_no = p.flow_no
left join t_bd_item_info i on i.item_no = sf.item_no
left join t_rm_travelagency_deductset d on d.agency_no = s.agency_no and d.item_clsno like substring(i.item_clsno,1,2) and d.branch_no = s.branch_no
left join t_bd_item_cls cls on cls.item_clsno = i.item_clsno
left join t_bd_travel_agency_cls acls on acls.agency_cls_no = a.agency_cls_no
where s.agency_no <> '' and (i.travel_flag <> '0' or i.travel_flag is null) {0}
group by s.agency_no,a.agency_name,a.contact_person,a.phone,acls.return_rate,d.cls_rate,s.record_no,s.person_num,s.branch_no 
) t
group by agency_no,agency_name,contact_person,phone,record_no,person_num 
) t1 
group by agency_no,agency_name,contact_person,phone ";
            // The innermost level works out sale_amt and sale_extract_amt as the per-class report
            // does: 'A' lines add, 'B' lines subtract, and @type picks the rate. The middle level
            // sets person_extract_amt to person_num times @person_price and adds it to the summed
            // sale commission for all_extract_amt. Example: a booking of 4 people with 3.5 of sale
            // commission and @person_price 10 gives person_extract_amt 40 and all_extract_amt
            // 43.5. The outer level adds these over the agency's bookings.
            StringBuilder sbWhere = new StringBuilder();
            // Each filter is appended only for a non-blank condition and applies in the innermost
            // query before any grouping. A booking matches a guide when that guide is one of its
            // rows in t_rm_record_sheet_guide.
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND @guide_no in (select guide_no from t_rm_record_sheet_guide where record_no = s.record_no)");
            }
            if (conditions.ContainsKey("reception_no") && !string.IsNullOrEmpty(conditions["reception_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND s.reception_no like @reception_no");
            }
            if (conditions.ContainsKey("record_no") && !string.IsNullOrEmpty(conditions["record_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND s.record_no like @record_no");
            }
            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND s.agency_no like @agency_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // An item class filter drops a booking's sale lines of other classes before the
                // totals, so sale_amt and its commission cover only that class. person_num still
                // counts the booking's full head count. Bookings with no line in the class drop
                // out.
                sbWhere.Append(" AND i.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND s.recept_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // GetParams widens @endDate to the end of its day or to the time argument, so
                // bookings made later on the end day are included.
                sbWhere.Append(" AND s.recept_date <= @endDate");
            }

            // The SQL text holds no other braces; any literal brace added to it must be doubled,
            // or string.Format throws.
            string querySql = string.Format(sql, sbWhere);

            return querySql;
        }

        /// <summary>
        /// person_price is left out of this list; only the head count and the money columns are
        /// summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            var sb = new StringBuilder();
            sb.Append("SUM(person_num) AS person_num,");
            sb.Append("SUM(sale_extract_amt) AS sale_extract_amt,");
            sb.Append("SUM(person_extract_amt) AS person_extract_amt,");
            sb.Append("SUM(sale_amt) AS sale_amt,");
            sb.Append("SUM(all_extract_amt) AS all_extract_amt");
            return sb.ToString();
        }

        protected override string GetDefaultSort()
        {
            return "agency_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var res = new List<SqlParameter>();
            // These defaults are always sent, but the SQL uses them only when the matching date
            // filter was appended.
            var beginDate = new DateTime(1900, 1, 1);
            var endDate = new DateTime(9999, 1, 1);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt != null)
                    beginDate = dt.Value;
            }
            res.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt != null)
                {
                    DateTime now = dt.Value;
                    // An end date of today or later, with time given, is capped at time. A past
                    // end day at midnight becomes 23:59:59 of that day instead.
                    if (DateTime.Compare(now, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        DateTime endDateTemp = (DateTime)conditions["endDate"].ToObject<DateTime?>();
                        endDate = endDateTemp.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            res.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("record_no") && !string.IsNullOrEmpty(conditions["record_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes record_no and item_clsno prefix matches. reception_no and
                // agency_no are passed as typed, so like matches the whole value.
                res.Add(new SqlParameter("@record_no", conditions["record_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("reception_no") && !string.IsNullOrEmpty(conditions["reception_no"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@reception_no", conditions["reception_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@guide_no", conditions["guide_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@agency_no", conditions["agency_no"].ToObject<string>().Trim()));
            }
            // The SQL always refers to @type; when not given it is sent as NULL.
            if (conditions.ContainsKey("type") && !string.IsNullOrEmpty(conditions["type"].ToObject<string>().Trim()))
            {
                // '0' uses the deduct-set rate by item class, falling back to the agency's 'ALL'
                // row and then 0, and '1' uses the agency class return_rate. A NULL @type matches
                // neither branch and falls through to @extract_rate, like any other value.
                res.Add(new SqlParameter("@type", conditions["type"].ToObject<string>().Trim()));
            }
            else
            {
                res.Add(new SqlParameter("@type", DBNull.Value));
            }
            if (conditions.ContainsKey("extract_rate") && !string.IsNullOrEmpty(conditions["extract_rate"].ToObject<string>().Trim()))
            {
                // The rate is converted to decimal and multiplies each booking's net sale amount,
                // so 0.05 on 70 gives 3.5.
                res.Add(new SqlParameter("@extract_rate", conditions["extract_rate"].ToObject<decimal>()));
            }
            else
            {
                // If extract_rate is missing, the parameter reaches SQL as NULL and the rate-based
                // amount falls back to 0 through isnull. A missing person_price is sent as 0.
                res.Add(new SqlParameter("@extract_rate", System.Data.SqlDbType.BigInt) { Value = DBNull.Value });
            }
            if (conditions.ContainsKey("person_price") && !string.IsNullOrEmpty(conditions["person_price"].ToObject<string>().Trim()))
            {
                // The price is converted to decimal and multiplies person_num in the middle level,
                // so 10 for 4 people gives 40.
                res.Add(new SqlParameter("@person_price", conditions["person_price"].ToObject<decimal>()));
            }
            else
            {
                // With 0, person_extract_amt is 0 and all_extract_amt equals the summed sale
                // commission.
                res.Add(new SqlParameter("@person_price", System.Data.SqlDbType.BigInt) { Value = 0 });
            }

            return res;
        }
    }
}
