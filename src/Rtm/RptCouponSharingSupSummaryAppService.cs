/*
 * Builds a per-supplier summary of coupon discount use and supplier cost sharing on top of
 * BaseReportAppService. GetSqlString produces the grouped query with a filter clause, and
 * GetParams supplies the matching SqlParameter values from the same conditions dictionary.
 * GetSumSqlString and GetDefaultSort name columns of that grouped result for totals and ordering.
 * Each optional placeholder appears in the SQL only under the same key-and-non-blank test that
 * adds its parameter, so the two methods must be changed together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Transactions;
using EVMETOR.ESHOP5.Domain.Rtm;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptCouponSharingSupSummaryAppService : BaseReportAppService<RptCouponSharingSupSummaryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each preferential flow row is joined through its certificate to the share settings
            // and supplier. share_type '2' treats share_rate as a fraction of the discount: 50 off
            // at rate 0.2 gives 10. Share_type '1' adds share_rate itself as a fixed amount per
            // use. Any other share_type gives NULL and is left out of the sum.
            string sql = @" 
          
                      select si.supcust_no sup_no,si.sup_name,count(p.flow_no) use_count,sum(p.preferential_amt) use_amt,sum(case b.share_type when '2' then p.preferential_amt*u.share_rate when '1' then u.share_rate end) share_amt from t_rm_giftcert_preferentialflow p
left join t_rm_gift_certificate c on c.giftcert_no = p.giftcert_no
left join t_rm_giftcert_baseinfo b on b.cert_code = c.cert_code
left join t_rm_giftcert_shareset u on u.cert_code = c.cert_code
left join t_bd_supcust_info si on si.supcust_no = u.supcust_no
{0}
group by si.supcust_no,si.sup_name";
            StringBuilder builder = new StringBuilder();
            
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
                {
                    builder.Append(@" AND p.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
                {
                    builder.Append(@" AND p.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("sup_no") && !string.IsNullOrWhiteSpace(conditions["sup_no"].ToObject<string>()))
                {
                    // GetParams passes the trimmed text with no wildcards added, so this matches
                    // exactly unless the caller includes % or _.
                    builder.Append(@" AND si.supcust_no LIKE @sup_no");
                }
                // This is appended unconditionally. So the WHERE clause is always emitted, and
                // flows whose certificate has no share setting are dropped despite the left join.
                builder.Append(" AND u.share_rate is not null ");
            // The branch restriction text is appended after the other filters and lands inside the
            // same WHERE 1=1 clause.
            string branch_no_and = GrantByBranch("p", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(branch_no_and);
            string whereSql = builder.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder.ToString()) : "";
            sql = string.Format(sql, whereSql);
            return sql;
        }
        protected override string GetSumSqlString()
        {
            // Totals are taken over the aliases of the grouped query, not over the base table
            // columns.
            return "SUM(use_amt) AS use_amt,SUM(use_count) AS use_count,SUM(share_amt) AS share_amt ";
        }
        protected override string GetDefaultSort()
        {
            return "sup_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>()
            {
            }; if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                // A present but unparsable or null-valued beginDate falls back to this floor, so
                // the filter stays in the SQL but excludes nothing.
                DateTime d = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begin.HasValue)
                    d = begin.Value;
                // Only the date part is kept, so the range starts at midnight of the chosen day.
                string beginDate = d.ToString("yyyy-MM-dd") + " 00:00:00";
                paramList.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                // Used when endDate parses to null, leaving the upper bound effectively open.
                DateTime d = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end.HasValue)
                {
                    // An end date of today or later is replaced by the supplied time when one is
                    // given. An end date equal to today at midnight is still earlier than
                    // DateTime.Now, so the inner branch restores it. Only an end later than the
                    // current moment takes time's date.
                    if (DateTime.Compare(end.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {//当前日期包含
                        d = time.Value;
                        if (DateTime.Compare(end.Value, DateTime.Now) < 0)
                        {//历史日期
                            d = end.Value;
                        }
                    }
                    else
                    {
                        d = end.Value;
                    }
                }
                // Any time-of-day from time or end is discarded; the bound becomes the chosen day
                // at 23:59:59.
                string endDate = d.ToString("yyyy-MM-dd") + " 23:59:59";
                paramList.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrWhiteSpace(conditions["sup_no"].ToObject<string>()))
            {
                // Trimmed so stray spaces around the code do not defeat the LIKE match.
                paramList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }

            return paramList;
        }
    }
    public class RptCouponSharingDetailDTO : BaseReportDTO
    {
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string sale_man { get; set; }
        public string cashier_man { get; set; }
        public string cert_type { get; set; }
        public decimal branch_share_amt { get; set; }
        public decimal sup_share_amt { get; set; }
    }
    /// <summary>
    /// 结算门店分摊报表
    /// </summary>
    public class RptSettleSharingBranchDetailDTO : BaseReportDTO
    {
        public string cert_type { get; set; }
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal preferential_amt { get; set; }
        public decimal share_rate { get; set; }
        public decimal share_amt { get; set; }
        public string share_type { get; set; }
        public string giftcert_no { get; set; }
    }
    /// <summary>
    /// 结算供应商分摊报表
    /// </summary>
    public class RptSettleSharingSupplyDetailDTO : BaseReportDTO
    {
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string cert_type { get; set; }
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal preferential_amt { get; set; }
        public decimal share_rate { get; set; }
        public decimal share_amt { get; set; }
        public string share_type { get; set; }
        public string giftcert_no { get; set; }
    }
    /// <summary>
    /// 结算门店分摊汇总报表
    /// </summary>
    public class RptSettleSharingBranchSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string cert_type { get; set; }
        public decimal preferential_amt { get; set; }
        public decimal share_rate { get; set; }
        public decimal share_amt { get; set; }
        public string share_type { get; set; }
    }
    /// <summary>
    /// 结算供应商分摊汇总报表
    /// </summary>
    public class RptSettleSharingSupplySummaryDTO : BaseReportDTO
    {
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string cert_type { get; set; }
        public decimal preferential_amt { get; set; }
        public decimal share_rate { get; set; }
        public decimal share_amt { get; set; }
        public string share_type { get; set; }
    }
    /// <summary>
    /// 供应商分摊统计表
    /// </summary>
    public class RptCouponSharingSupSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// Property names match the column aliases selected in GetSqlString. use_count comes from
        /// count() and fits an int.
        /// </summary>
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public int use_count { get; set; }
        public decimal use_amt { get; set; }
        public decimal share_amt { get; set; }
    }
    /// <summary>
    /// 门店分摊统计表
    /// </summary>
    public class RptCouponSharingBranchSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// Same shape as the supplier summary, keyed by branch instead of supplier.
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public int use_count { get; set; }
        public decimal use_amt { get; set; }
        public decimal share_amt { get; set; }
    }
}
