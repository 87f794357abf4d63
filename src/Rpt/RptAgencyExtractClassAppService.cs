/*
 * Builds the commission report per agency and item class: GetSqlString assembles one SQL statement
 * with optional AND filters, and GetParams builds the matching SqlParameter list from the same
 * conditions. Both methods test each condition the same way (present and non-blank after Trim), so
 * every @name a filter refers to has a parameter. @type and @extract_rate are always added because
 * the SELECT uses them. GetSumSqlString and GetDefaultSort return the aggregate list and the sort
 * column.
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
    public class RptAgencyExtractClassAppService : BaseReportAppService<RptAgencyExtractClassDTO>
    {
        /// <summary>
        /// Returns the query with {0} replaced by the filters built below; the operator, branch and
        /// area arguments are not used here. The GROUP BY also lists branch_no, cls_rate and
        /// return_rate because the rate expressions use them outside an aggregate, so each row's
        /// sum is taken under a single rate. The payflow subquery is made distinct so a flow listed
        /// in several payflow rows adds its sale lines once.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // sell_way 'A' counts as plus and 'B' as minus; any other value gives NULL, which SUM
            // skips, and isnull turns an empty sum into 0, so A 100 and B 30 give sale_amt 70.
            // @type '0' takes the deduct-set rate whose class matches the first two characters of
            // the item class, falling back to the agency and branch row with class 'ALL', then to
            // 0. '1' takes the agency class return_rate, and anything else uses @extract_rate. At
            // rate 0.05, 70 gives sale_extract_amt 3.5.
            string sql = @"select distinct s.agency_no,a.agency_name,i.item_clsno,cls.item_clsname,isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0) as sale_amt,
isnull((case @type when '0' then isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0)*(case when d.cls_rate is null then (select (case when d1.cls_rate is null then 0 else d1.cls_rate end) from t_rm_travelagency_deductset d1 where d1.agency_no = s.agency_no and d1.branch_no = s.branch_no and d1.item_clsno = 'ALL') else d.cls_rate end) when '1' then isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0)*acls.return_rate else isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0)*@extract_rate end),0) as sale_extract_amt,
isnull((case @type when '0' then (case when d.cls_rate is null then (select (case when d1.cls_rate is null then 0 else d1.cls_rate end) from t_rm_travelagency_deductset d1 where d1.agency_no = s.agency_no and d1.branch_no = s.branch_no and d1.item_clsno = 'ALL') else d.cls_rate end) when '1' then acls.return_rate else @extract_rate end),0) as extract_rate 
from t_rm_record_sheet s 
left join t_bd_travel_agency a on a.agency_no = s.agency_no
left join (select distinct record_no, flow_no from t_rm_payflow) p on p.record_no = s.record_no
left join t_rm_saleflow sf on sf.flow_no = p.flow_no --and sf.item_no not in (select item_no from t_bd_item_info where travel_flag = '0')
left join t_bd_item_info i on i.item_no = sf.item_no
left join t_rm_travelagency_deductset d on d.agency_no = s.agency_no and d.item_clsno like substring(i.item_clsno,1,2) and d.branch_no = s.branch_no
left join t_bd_item_cls cls on cls.item_clsno = i.item_clsno
left join t_bd_travel_agency_cls acls on acls.agency_cls_no = a.agency_cls_no
where s.agency_no <> ''  and (i.travel_flag <> '0' or i.travel_flag is null) {0}
group by s.agency_no,a.agency_name,acls.return_rate,d.cls_rate,i.item_clsno,cls.item_clsname,s.branch_no ";
            // The WHERE already drops items whose travel_flag is '0'. It keeps rows where
            // travel_flag is NULL, which includes bookings with no matching item.
            StringBuilder sbWhere = new StringBuilder();
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                // A record matches when the given guide is any one of the guides linked to it, so
                // a record with several guides shows up under each of them.
                sbWhere.Append(" AND @guide_no in (select guide_no from t_rm_record_sheet_guide where record_no = s.record_no)");
            }
            if (conditions.ContainsKey("reception_no") && !string.IsNullOrEmpty(conditions["reception_no"].ToObject<string>().Trim()))
            {
                // reception_no and agency_no go to like without a wildcard, so they match the
                // whole value. record_no and item_clsno get a trailing % in GetParams and match as
                // prefixes.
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
                sbWhere.Append(" AND i.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // GetParams widens @endDate to the end of its day or to the time argument, so the
                // <= here includes bookings made later that day.
                sbWhere.Append(" AND s.recept_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND s.recept_date <= @endDate");
            }

            // The SQL text holds no other braces; any literal brace added to it must be doubled,
            // or string.Format throws.
            string querySql = string.Format(sql, sbWhere);

            return querySql;
        }

        /// <summary>
        /// Only the two money columns are summed; extract_rate is not in the list.
        /// </summary>
        protected override string GetSumSqlString()
        {
            var sb = new StringBuilder();
            sb.Append("SUM(sale_extract_amt) AS sale_extract_amt,");
            sb.Append("SUM(sale_amt) AS sale_amt");
            return sb.ToString();
        }

        protected override string GetDefaultSort()
        {
            return "agency_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var res = new List<SqlParameter>();
            // These defaults span any realistic date and are always sent; the SQL uses them only
            // when the matching date filter was appended.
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
                    // An end date of today or later, with time given, is capped at time. Otherwise
                    // the day is closed, so an end date at midnight becomes 23:59:59 of that day.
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
                // The trailing % makes record_no a prefix match: 'R01' also matches 'R0123'.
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
            // The SQL always refers to @type; when type is missing it is sent as "".
            if (conditions.ContainsKey("type") && !string.IsNullOrEmpty(conditions["type"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@type", conditions["type"].ToObject<string>().Trim()));
            }
            else
            {
                res.Add(new SqlParameter("@type", ""));
            }
            if (conditions.ContainsKey("extract_rate") && !string.IsNullOrEmpty(conditions["extract_rate"].ToObject<string>().Trim()))
            {
                // The rate is converted to decimal and multiplies the net sale amount directly, so
                // 0.05 means five percent.
                res.Add(new SqlParameter("@extract_rate", conditions["extract_rate"].ToObject<decimal>()));
            }
            else
            {
                // With no rate given, @extract_rate is added with a type and a DBNull value, so it
                // reaches SQL as NULL and the isnull in the SQL turns the commission to 0.
                res.Add(new SqlParameter("@extract_rate", System.Data.SqlDbType.BigInt) { Value = DBNull.Value });
            }

            return res;
        }
    }
}
