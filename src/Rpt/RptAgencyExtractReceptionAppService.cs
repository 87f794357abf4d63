/*
 * Builds the per-reception commission report for travel agencies as one SQL text with a filter
 * slot, plus a parameter list, both read from the same request conditions. GetSqlString fills the
 * slot with an AND clause for each condition given. GetParams adds a parameter for each of those
 * same conditions, and always adds @beginDate, @endDate, @type, @extract_rate and @person_price.
 * Both methods test each condition the same way, so a new filter must be added to both, or the SQL
 * will name a parameter that was never sent. GetSumSqlString and GetDefaultSort refer to columns
 * by this query's aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 旅行社按接待提成报表；
    /// </summary>
    public class RptAgencyExtractReceptionAppService : BaseReportAppService<RptAgencyExtractReceptionDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows come from record sheets with a non-empty agency, through each record's payflow
            // rows to its sale lines and items; items with travel_flag '0' are left out. sale_amt
            // counts sell_way 'A' as plus and 'B' as minus, and other ways add nothing. With @type
            // '0' the rate is the agency's deduct setting for the item class's first two
            // characters, else its 'ALL' row, else 0. With '1' it is the agency class return_rate,
            // and any other type uses @extract_rate. Example, type '0': A 100, B 30 and rate 0.05
            // give sale_amt 70 and sale_extract_amt 3.5.
            string strSql = @"select distinct s.agency_no,a.agency_name,s.record_no,s.reception_no,
isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0) as sale_amt,s.person_num,
a.contact_person,a.phone,
isnull((case @type when '0' then isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0)*(case when d.cls_rate is null then (select (case when d1.cls_rate is null then 0 else d1.cls_rate end) from t_rm_travelagency_deductset d1 where d1.agency_no = s.agency_no and d1.branch_no = s.branch_no and d1.item_clsno = 'ALL') else d.cls_rate end) when '1' then isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0)*acls.return_rate else isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0)*@extract_rate end),0) as sale_extract_amt, 
(s.person_num*@person_price) as person_extract_amt,
person_price=@person_price,
all_extract_amt=isnull((case @type when '0' then isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0)*(case when d.cls_rate is null then (select (case when d1.cls_rate is null then 0 else d1.cls_rate end) from t_rm_travelagency_deductset d1 where d1.agency_no = s.agency_no and d1.branch_no = s.branch_no and d1.item_clsno = 'ALL') else d.cls_rate end) when '1' then isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0)*acls.return_rate else isnull(sum(case sf.sell_way when 'A' then sf.sale_money when 'B' then -sf.sale_money end),0)*@extract_rate end),0)+(s.person_num*@person_price) 
from t_rm_record_sheet s 
left join t_bd_travel_agency a on a.agency_no = s.agency_no
left join (select distinct record_no, flow_no from t_rm_payflow) p on p.record_no = s.record_no
left join t_rm_saleflow sf on sf.flow_no = p.flow_no
left join t_bd_item_info i on i.item_no = sf.item_no
left join t_rm_travelagency_deductset d on d.agency_no = s.agency_no and d.item_clsno like substring(i.item_clsno,1,2) and d.branch_no = s.branch_no
left join t_bd_item_cls cls on cls.item_clsno = i.item_clsno
left join t_bd_travel_agency_cls acls on acls.agency_cls_no = a.agency_cls_no
where s.agency_no <> '' and (i.travel_flag <> '0' or i.travel_flag is null) {0}
group by s.agency_no,a.agency_name,a.contact_person,a.phone,acls.return_rate,d.cls_rate,s.record_no,s.reception_no,s.person_num,s.branch_no ";

            #region 查询条件
            // Each clause starts with ' AND ' so it can follow the fixed where terms, and the
            // fragments hold only parameter names, never the entered values.
            StringBuilder where = new StringBuilder();
            // A record matches when the given guide is among its rows in t_rm_record_sheet_guide,
            // so a record with several guides matches any one of them.
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND @guide_no in (select guide_no from t_rm_record_sheet_guide where record_no = s.record_no)");
            }
            // GetParams sends @reception_no and @agency_no without a trailing '%', so these like
            // tests match the whole value unless the entered text has wildcards of its own;
            // @record_no and @item_clsno get '%' and match by prefix.
            if (conditions.ContainsKey("reception_no") && !string.IsNullOrEmpty(conditions["reception_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND s.reception_no like @reception_no");
            }
            if (conditions.ContainsKey("record_no") && !string.IsNullOrEmpty(conditions["record_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND s.record_no like @record_no");
            }
            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND s.agency_no like @agency_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_clsno like @item_clsno");
            }
            // The date clauses appear only when a date was entered, although GetParams sends both
            // date parameters every time.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND s.recept_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(@" AND s.recept_date <= @endDate");
            }
            #endregion

            // string.Format puts the clauses into {0}, before the group by, and an empty builder
            // leaves no filter. Any other brace added to the SQL text must be doubled. Because
            // d.cls_rate is in the grouping, a record whose items hit different deduct rates gives
            // one row per rate.
            string sql = string.Format(strSql, where);
            return sql;
        }


        protected override string GetSumSqlString()
        {
            // These names are the aliases from the select list; the sums must stay in step with
            // those columns.
            return "SUM(person_num) AS person_num,SUM(sale_extract_amt) AS sale_extract_amt,SUM(person_extract_amt) AS person_extract_amt,SUM(sale_amt) AS sale_amt,SUM(all_extract_amt) AS all_extract_amt";
        }

        protected override string GetDefaultSort()
        {
            return "agency_no";
        }

        /// <summary>
        /// 设置查询变量；
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            // The fallback bounds lie far before and after any real receipt date; the where clause
            // uses them only when the matching date was given.
            DateTime defaultBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime defaultEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin != null) defaultBeginDate = begin.Value;
            }
            list.Add(new SqlParameter("@beginDate", defaultBeginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                if (end != null)
                {
                    DateTime endTime = end.Value;
                    // An end date of today or later is replaced by the supplied time when there is
                    // one. Any other end date is moved to 23:59:59 of its own day, so the <= test
                    // takes in the whole day. Example: yesterday at midnight becomes yesterday at
                    // 23:59:59.
                    if (DateTime.Compare(endTime, DateTime.Now.Date) >= 0 && time != null)
                    {
                        defaultEndDate = time.Value;
                    }
                    else
                    {
                        defaultEndDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            list.Add(new SqlParameter("@endDate", defaultEndDate));

            if (conditions.ContainsKey("record_no") && !string.IsNullOrEmpty(conditions["record_no"].ToObject<string>().Trim()))
            {
                // Appending '%' makes a prefix match: 'R01' becomes like 'R01%' and also takes
                // 'R0100'.
                list.Add(new SqlParameter("@record_no", conditions["record_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("reception_no") && !string.IsNullOrEmpty(conditions["reception_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@reception_no", conditions["reception_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@guide_no", conditions["guide_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@agency_no", conditions["agency_no"].ToObject<string>().Trim()));
            }
            // The SQL always refers to @type; when not given it is sent as "".
            if (conditions.ContainsKey("type") && !string.IsNullOrEmpty(conditions["type"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@type", conditions["type"].ToObject<string>().Trim()));
            }
            else
            {
                list.Add(new SqlParameter("@type", ""));
            }
            //提成比例 
            if (conditions.ContainsKey("extract_rate") && !string.IsNullOrEmpty(conditions["extract_rate"].ToObject<string>().Trim()))
            {
                // The entered rate multiplies the signed sale total as it is: 0.05 on 70 gives
                // 3.5.
                list.Add(new SqlParameter("@extract_rate", conditions["extract_rate"].ToObject<decimal>()));
            }
            else
            {
                // With no rate the parameter is NULL in SQL. When @type is neither '0' nor '1',
                // the isnull around the product then turns sale_extract_amt into 0.
                list.Add(new SqlParameter("@extract_rate", System.Data.SqlDbType.BigInt) { Value = DBNull.Value });
            }
            //人头提成价
            if (conditions.ContainsKey("person_price") && !string.IsNullOrEmpty(conditions["person_price"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@person_price", conditions["person_price"].ToObject<decimal>()));
            }
            else
            {
                // With no price, person_price, person_extract_amt and all_extract_amt are NULL on
                // every row, while sale_extract_amt still has its value.
                list.Add(new SqlParameter("@person_price", System.Data.SqlDbType.BigInt) { Value = DBNull.Value });
            }

            return list;
        }
    }
}
