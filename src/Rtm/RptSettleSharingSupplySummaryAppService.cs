/*
 * Summarizes approved sheets whose trans_no is 'FS' by supplier. Detail lines sharing a supplier,
 * coupon type, share type and share rate become one row with summed discount and share amounts.
 * GetSqlString fills the filter slot from the present, non-blank condition keys, and GetParams
 * binds values for the same keys. The sum and sort overrides refer to the grouped output columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSettleSharingSupplySummaryAppService : BaseReportAppService<RptSettleSharingSupplySummaryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
                                              string currentOperId, string currentBranchNo, string currentBranchTradeType, 
                                              bool isAreaLogin, string currentAreaNo)
        {
            // Grouping is on the raw codes, while the select shows CASE labels. Example: two lines
            // for one supplier, type and rate with discounts 40 and 60 and share_amt 4 and 6
            // produce one row of 100 and 10. Masters whose supplier is missing from
            // t_bd_supcust_info group under a NULL sup_no.
            string sqlBase = @" 
                     select si.supcust_no sup_no,si.sup_name,(case b.cert_type when '0' then '代金券' when '1' then '领用券' when '2' then '折扣券' end) cert_type,
sum(d.preferential_amt) preferential_amt,(case d.share_type when '1' then '按固定金额' when '2' then '按比率' end) share_type,d.share_rate,sum(d.share_amt) share_amt 
from t_fm_recpay_ft_master m
left join t_fm_recpay_ft_detail d on d.sheet_no = m.sheet_no
left join t_rm_gift_certificate c on c.giftcert_no = d.giftcert_no
left join t_rm_giftcert_baseinfo b on b.cert_code = c.cert_code
--left join t_rm_giftcert_shareset s on s.cert_code = c.cert_code
left join t_bd_supcust_info si on si.supcust_no = m.supcust_no
where m.approve_flag = '1' and m.trans_no = 'FS' {0}
group by si.supcust_no,si.sup_name,b.cert_type,d.share_type,d.share_rate";
            StringBuilder conditionSql = new StringBuilder();

            //开始时间
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Filters apply to detail lines before grouping, not to the summed rows.
                conditionSql.Append(" AND m.oper_date >= @beginDate ");
            }
            //结束时间
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND m.oper_date <= @endDate ");
            }
            //供应商编码
            if (conditions.ContainsKey("sup_no") &&
                !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // Matches the master's supplier code exactly, since GetParams adds no wildcard.
                conditionSql.Append(" AND m.supcust_no LIKE @sup_no");
            }
            //券分类
            if (conditions.ContainsKey("cert_type") &&
                !string.IsNullOrEmpty(conditions["cert_type"].ToObject<string>().Trim()))
            {
                // Compares the raw cert_type code, so the caller passes a code rather than the
                // label.
                conditionSql.Append(" AND b.cert_type LIKE @cert_type");
            }

            // Permission clause for alias m with "branch_flag", appended after the user filters.
            string grantbybranch = GrantByBranch("m", "branch_flag", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            conditionSql.Append(grantbybranch);

            // Only a space is prepended, because the base query already opens the WHERE.
            string conditionSqlStr = conditionSql.Length > 0 ? string.Format(" {0}", conditionSql.ToString()) : "";

            string resultSql = string.Format(sqlBase, conditionSqlStr);
            return resultSql;
        }

        protected override string GetSumSqlString()
        {
            // Adds the grouped preferential_amt and share_amt values into grand totals.
            return "SUM(preferential_amt) AS preferential_amt,SUM(share_amt) AS share_amt ";
        }

        protected override string GetDefaultSort()
        {
            // Default ordering by the supplier alias sup_no.
            return "sup_no";
        }

        /// <summary>
        /// Each parameter is added only when GetSqlString emitted its placeholder, under the
        /// identical key test.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            DateTime? dateValue;

            //开始时间
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dateValue = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                // Without a converted value the floor is year 1900. The time of day is always
                // reset to 00:00:00.
                if (dateValue.HasValue) beginTime = dateValue.Value;
                string beginTimeStr = beginTime.ToString("yyyy-MM-dd") + " 00:00:00";
                paras.Add(new SqlParameter("@beginDate", beginTimeStr));
            }

            //结束时间
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dateValue = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dateValue.HasValue)
                {
                    // Ends on or after today with time given are capped at time's day, unless the
                    // end is already before now, as with today at midnight. Otherwise the end
                    // value is used as given.
                    if (DateTime.Compare(dateValue.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = time.Value;
                        //报表查询的时候，只允许查往前走的时间记录
                        if (DateTime.Compare(dateValue.Value, DateTime.Now) < 0)
                        {
                            endTime = dateValue.Value;
                        }
                    }
                    else
                    {
                        endTime = dateValue.Value;
                    }
                }
                // Keeping only the date and appending 23:59:59 makes the last day count in full.
                string endTimeStr = endTime.ToString("yyyy-MM-dd") + " 23:59:59";
                paras.Add(new SqlParameter("@endDate", endTimeStr));
            }

            //供应商编码
            if (conditions.ContainsKey("sup_no") &&
                !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }

            //券分类
            if (conditions.ContainsKey("cert_type") &&
                !string.IsNullOrEmpty(conditions["cert_type"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@cert_type", conditions["cert_type"].ToObject<string>().Trim()));
            }


            return paras;
        }
    }
}
