/*
 * Builds a per-branch, per-source-province summary of reception records and their sales, with
 * counts, net amounts, averages and a buyer ratio. The SQL works in three layers. The inner query
 * groups each record's payments by flow and direction, the middle one folds those rows into an
 * amount per record, and the outer one counts records and sums people and money per branch and
 * province. GetSqlString adds the branch grant and optional filters, GetParams supplies values
 * under the same key tests, and GetSumSqlString gives totals that recompute the averages from
 * summed figures.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptReceptProvinceAnalysisAppService : BaseReportAppService<RptReceptProvinceAnalysisDTO>
    {
        /// <summary>
        /// Filters go into the inner query's WHERE, so they act on records and payments before any
        /// grouping. Under default null handling, s.agency_no &lt;&gt; '' also drops records whose
        /// agency_no is null. sale_person counts a record's sale payments (sell_way 'A') whose
        /// amount differs from the total of returns whose voucher_no names that payment's flow_no.
        /// A sale of 100 refunded 100 drops out, one refunded 30 still counts, and one with no
        /// return counts because isnull turns the missing sum into 0.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // In the outer layer each middle row stands for a record, so count(branch_no) gives
            // recept_count. Each ratio returns 0 when its divisor is 0. For example, 4 records, 8
            // people, 3 buyers and a net 1200 give avg_team_amt 300, avg_sale_amt 150,
            // avg_sale_price 400 and sale_per '37.50%' (100.0*3/8 cast to decimal(8,2)); with no
            // people sale_per reads '0.00%'. The middle layer groups by record together with
            // person_num and sale_person, so a record collapses to one row only when its inner
            // rows agree on both.
            string sqlStr = @"select branch_no,branch_name,province_name,count(branch_no) as recept_count,sum(person_num) as person_num,sum(sale_person) as sale_person,sum(sale_amt) as sale_amt,
(case count(branch_no) when 0 then 0 else sum(sale_amt)/count(branch_no) end) as avg_team_amt,
(case sum(person_num) when 0 then 0 else sum(sale_amt)/sum(person_num) end) as avg_sale_amt,
(case sum(sale_person) when 0 then 0 else sum(sale_amt)/sum(sale_person) end) as avg_sale_price,
(case sum(person_num) when 0 then '0.00' else cast(cast(isnull((100.0*sum(sale_person)/sum(person_num)),0) as decimal(8,2)) as varchar) end) + '%' as sale_per 
from (
select branch_no,branch_name,province_name,record_no,count(record_no) as recept_count,person_num,sale_person,sum(sale_amt) as sale_amt
from (
select s.record_no,s.branch_no,b.branch_name,prov.province_name,count(s.record_no) as recept_count,
sum(s.person_num) as person_num,
(select count(1) from t_rm_payflow p2 where p2.record_no = s.record_no and p2.sell_way = 'A' and p2.sale_amount<>(select isnull(sum(p1.sale_amount),0) from t_rm_payflow p1 where p1.voucher_no=p2.flow_no and p1.sell_way='B') ) as sale_person,
isnull(sum(case p.sell_way when 'A' then p.sale_amount when 'B' then -p.sale_amount end),0) as sale_amt
from t_rm_record_sheet s
left join t_bd_travel_agency a on a.agency_no = s.agency_no
left join t_bd_province_info prov on prov.province_no = a.province_no
left join t_bd_branch_info b on b.branch_no = s.branch_no 
left join t_rm_payflow p on p.record_no = s.record_no
where s.agency_no <> '' {0} {1} 
group by s.branch_no,b.branch_name,prov.province_name,s.record_no,p.flow_no,p.sell_way
) t
group by branch_no,branch_name,province_name,record_no,sale_person,person_num 
) t1
group by branch_no,branch_name,province_name ";

            StringBuilder whereStr = new StringBuilder();
            StringBuilder grantStr = new StringBuilder();
            // The grant text lands in grantStr, which string.Format places in the template's {1}
            // slot.
            string branchWhereStr = this.GrantByBranch("b", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            grantStr.Append(branchWhereStr);

            // The guide filter is an exact match against any guide listed on the record, and it
            // takes no wildcard.
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND @guide_no in (select guide_no from t_rm_record_sheet_guide where record_no = s.record_no) ");
            }

            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND s.agency_no like @agency_no");
            }

            if (conditions.ContainsKey("province_no") && !string.IsNullOrEmpty(conditions["province_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND prov.province_no like @province_no");
            }

            // The dates here apply to s.recept_date, so a record and all its payments fall in or
            // out of the range together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND s.recept_date >= @beginDate");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND s.recept_date <= @endDate");
            }

            string sql = string.Format(sqlStr, whereStr, grantStr);

            return sql;
        }

        /// <summary>
        /// Averages are recomputed from the summed totals rather than summed themselves. Rows with
        /// 2 teams and 600 and with 3 teams and 300 give avg_team_amt 900/5 = 180, not 300 + 100.
        /// No sale_per total is produced here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(person_num) AS person_num,SUM(sale_person) AS sale_person,SUM(recept_count) AS recept_count,SUM(sale_amt) AS sale_amt," +
                "(CASE SUM(recept_count) WHEN 0 THEN 0 ELSE (SUM(sale_amt)/SUM(recept_count)) END) AS avg_team_amt," +
                "(CASE SUM(person_num) WHEN 0 THEN 0 ELSE (SUM(sale_amt)/SUM(person_num)) END) AS avg_sale_amt," +
                "(CASE SUM(sale_person) WHEN 0 THEN 0 ELSE (SUM(sale_amt)/SUM(sale_person)) END) AS avg_sale_price";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parames = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                if (date != null)
                {
                    beginDate = date.Value;
                }
            }
            parames.Add(new SqlParameter("@beginDate", beginDate));
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                if (date != null)
                {
                    DateTime ddd = date.Value;
                    DateTime sjsj = DateTime.Now;
                    int result = System.DateTime.Compare(ddd, sjsj.Date);

                    // The comparison is against today's midnight, so an end date at any hour of
                    // today also takes time.
                    if (result >= 0 && time.HasValue)
                        endDate = time.Value;
                    else
                    {
                        sjsj = date.Value;
                        sjsj = sjsj.AddHours(23);
                        sjsj = sjsj.AddMinutes(59);
                        endDate = sjsj.AddSeconds(59);
                    }
                }
            }
            parames.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                parames.Add(new SqlParameter("@guide_no", conditions["guide_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                parames.Add(new SqlParameter("@agency_no", conditions["agency_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("province_no") && !string.IsNullOrEmpty(conditions["province_no"].ToObject<string>().Trim()))
            {
                parames.Add(new SqlParameter("@province_no", conditions["province_no"].ToObject<string>().Trim()));
            }

            return parames;
        }
    }

    /// <summary>
    /// Holds one row of the per-branch, per-province query. Its property names match that query's
    /// column aliases. sale_per is text such as '37.50%' built in SQL, and avg_sale_price is
    /// sale_amt divided by sale_person.
    /// </summary>
    public class RptReceptProvinceAnalysisDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 分公司编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 分公司名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 客源地名称
        /// </summary>
        public string province_name { get; set; }

        /// <summary>
        /// 接待人数
        /// </summary>
        public int recept_count { get; set; }

        /// <summary>
        /// 游客人数
        /// </summary>
        public int person_num { get; set; }

        /// <summary>
        /// 成交人数
        /// </summary>
        public int sale_person { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 平均团队金额
        /// </summary>
        public decimal? avg_team_amt { get; set; }

        /// <summary>
        /// 引团平均消费
        /// </summary>
        public decimal? avg_sale_amt { get; set; }

        /// <summary>
        /// 成熟率
        /// </summary>
        public string sale_per { get; set; }

        /// <summary>
        /// 平均成交单价
        /// </summary>
        public decimal? avg_sale_price { get; set; }
    }
}
