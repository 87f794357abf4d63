/*
 * Builds the gift-certificate use report for the shared report base class from five overrides: SQL
 * parameters taken from the request conditions, a call to pr_certificate_use_analysis, a row query
 * over the global temporary table ##RptVipGiftCertificateUseAnalysis, summary-row aggregates and a
 * default sort. The row and summary queries recompute the two rates from their raw counts, so they
 * stay consistent with each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Common;
using Infrastructure = EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipGiftCertificateUseAnalysisAppService : BaseReportAppService<RptVipGiftCertificateUseAnalysisDTO>
    {

        /// <summary>
        /// Each parameter is added only when its condition key is present, so the returned list can
        /// hold fewer parameters than the five the exec string names.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, 
            DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            // A blank beginDate adds no @from at all. A value that deserializes to null falls back
            // to 1900-01-01.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime from = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    from = (DateTime)beginDate;
                ps.Add(new SqlParameter("@from", from));
            }
            // A blank endDate adds no @to. A null endDate falls back to 9999-01-01.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime to = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate!= null)
                {
                    // If the end date is today or later and a time was supplied, the current time
                    // is used. Otherwise the bound is stretched to 23:59:59 of that day, so
                    // 2020-03-05 becomes 2020-03-05 23:59:59 and the whole day is included.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time.HasValue)
                        to = time.Value;
                    else
                        to = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                // 结束日期->今天的话取系统时间
                ps.Add(new SqlParameter("@to", to));
            }
            // A trailing % is appended to the plan number and, below, to the coupon type, for
            // prefix matching. An empty plan number yields just "%".
            if (conditions.ContainsKey("planNo"))
            {
                ps.Add(new SqlParameter("@vmplan_no", conditions["planNo"].ToObject<string>().Trim() + "%")); //计划编号
            }
            if (conditions.ContainsKey("couponType"))
            {
                ps.Add(new SqlParameter("@gift_type_id", conditions["couponType"].ToObject<string>().Trim() + "%")); //礼品劵管理编码 
            }
            if (conditions.ContainsKey("typeFlag")) // 优惠券类型 0=代金券，1=领用券，2=折扣券
            {
                ps.Add(new SqlParameter("@type_flag", conditions["typeFlag"].ToObject<string>()));
            }
            return ps;
        }
        protected override string GetSPSqlString()
        {
            // Named arguments bind each procedure argument to the same-named SqlParameter from
            // GetSPParams.
            return "exec pr_certificate_use_analysis @from=@from,@to=@to,@gift_type_id=@gift_type_id"
                                                    + ",@type_flag=@type_flag"
                                                    + ",@vmplan_no=@vmplan_no;";
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return @"select 
                        gifttype_id as cert_code,
			            gifttype_name as cert_memo,
			            limit_goods,
			            limit_goodstype,
                        case when limit_goods=0 then '通用券' when limit_goodstype='I' then '单品券' when limit_goodstype='C' then '品类券' else '品牌券' end as type_flag,
			            send_num,
			            use_num,
			            case send_num when 0 then 0 else ROUND(use_num/send_num,4) end as use_num_percent,
			            use_amt,
			            sale_amt,
			            case sale_amt when 0 then 0 else ROUND(use_amt/sale_amt,4) end as use_amt_percent,
			            branch_num,
			            send_cust_num,
			            use_cust_num,
			            notuse_vip_num
                    from ##RptVipGiftCertificateUseAnalysis";
        }
        protected override string GetSumSqlString()
        {
            // The isnull wrappers make an all-null or zero total yield a rate of 0 rather than a
            // division by zero. The rates are computed from the summed counts, not by adding up
            // row rates.
            return @"sum(send_num) as send_num,
			        sum(use_num) as use_num,
                    case when isnull(sum(send_num),0)=0 then 0 else round(isnull(sum(use_num),0)/isnull(sum(send_num),0),4) end as use_num_percent,
			        sum(use_amt) as use_amt,
			        sum(sale_amt) as sale_amt,
                    case when isnull(sum(sale_amt),0)=0 then 0 else round(isnull(sum(use_amt),0)/isnull(sum(sale_amt),0),4) end as use_amt_percent,
                    sum(branch_num) as branch_num,
			        sum(send_cust_num) as send_cust_num,
			        sum(use_cust_num) as use_cust_num,
			        sum(notuse_vip_num) as notuse_vip_num";
        }
        protected override string GetDefaultSort()
        {
            return "cert_code asc";
        }
        /// <summary>
        /// Maps trimmed type codes to names: 0 gives 代金券, 1 gives 领用券, 2 gives 折扣券, and any other
        /// code gives 未知券类型. It overwrites name in place.
        /// </summary>
        static Action<CouponTypeDTO> acts = u =>
        {
            u.name = u.name.Trim() == "0" ? "代金券" : u.name.Trim() == "1" ? "领用券" : u.name.Trim() == "2" ? "折扣券" : "未知券类型";
        };
    }
}
