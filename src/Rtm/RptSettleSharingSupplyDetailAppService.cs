/*
 * Lists each detail line of approved sheets whose trans_no is 'FS', grouped by nothing. Each row
 * shows the sheet's supplier, the coupon-type label, voucher and certificate numbers, the
 * certificate's paying branch, the discount, the share-type label, the rate and the stored share
 * amount. GetSqlString adds optional date, supplier and coupon-type clauses. GetParams binds the
 * matching values under the same tests. The sum and sort overrides refer to that select list.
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
    public class RptSettleSharingSupplyDetailAppService : BaseReportAppService<RptSettleSharingSupplyDetailDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
                                              string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                              bool isAreaLogin, string currentAreaNo)
        {
            // The supplier comes from the master sheet, but the branch comes from the
            // certificate's pay_branch, so lines whose certificate row is missing show a NULL
            // branch. {0} is the only format item; any added brace must be doubled.
            string sqlBase = @" 
                     select si.supcust_no sup_no,si.sup_name,(case b.cert_type when '0' then '代金券' when '1' then '领用券' when '2' then '折扣券' end) cert_type,
d.voucher_no flow_no,d.giftcert_no,c.pay_branch branch_no,bi.branch_name,d.preferential_amt,(case d.share_type when '1' then '按固定金额' when '2' then '按比率' end) share_type,d.share_rate,d.share_amt 
from t_fm_recpay_ft_master m
left join t_fm_recpay_ft_detail d on d.sheet_no = m.sheet_no
left join t_rm_gift_certificate c on c.giftcert_no = d.giftcert_no
left join t_rm_giftcert_baseinfo b on b.cert_code = c.cert_code
left join t_bd_branch_info bi on bi.branch_no = c.pay_branch
left join t_bd_supcust_info si on si.supcust_no = m.supcust_no
where m.approve_flag = '1' and m.trans_no = 'FS' {0} ";
            StringBuilder conditionSql = new StringBuilder();

            //开始时间
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND m.oper_date >= @beginDate ");
            }
            //结束时间
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Both date bounds test the master sheet's oper_date, so a sheet's lines are kept
                // or dropped as a unit.
                conditionSql.Append(" AND m.oper_date <= @endDate ");
            }
            //供应商编码
            if (conditions.ContainsKey("sup_no") &&
                !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // Filters on the master's supplier. Since GetParams adds no %, the LIKE matches
                // the trimmed code exactly unless the value holds wildcards.
                conditionSql.Append(" AND m.supcust_no LIKE @sup_no");
            }
            //券分类
            if (conditions.ContainsKey("cert_type") &&
                !string.IsNullOrEmpty(conditions["cert_type"].ToObject<string>().Trim()))
            {
                // Expects a raw cert_type code, not the text label shown in the result.
                conditionSql.Append(" AND b.cert_type LIKE @cert_type");
            }

            // The permission clause targets alias m with "branch_flag"; the branch column shown
            // comes from the certificate instead.
            string grantbybranch = GrantByBranch("m", "branch_flag", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            conditionSql.Append(grantbybranch);

            // The base query's own WHERE means only a space is prepended; with no filters the slot
            // stays empty.
            string conditionSqlStr = conditionSql.Length > 0 ? string.Format(" {0}", conditionSql.ToString()) : "";

            string resultSql = string.Format(sqlBase, conditionSqlStr);
            return resultSql;
        }

        protected override string GetSumSqlString()
        {
            // Totals preferential_amt and share_amt across the listed lines.
            return "SUM(preferential_amt) AS preferential_amt,SUM(share_amt) AS share_amt ";
        }

        protected override string GetDefaultSort()
        {
            // Sorts by the supplier code alias sup_no, so renaming that alias needs a change here.
            return "sup_no";
        }

        /// <summary>
        /// Keys and tests mirror GetSqlString. A placeholder without its parameter makes SQL Server
        /// reject the query.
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
                // A null conversion keeps the year-1900 floor. Either way only the date is kept,
                // with 00:00:00 appended.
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
                    // Ends on or after today with time given become time's day, unless the end is
                    // already earlier than now. Past ends and calls with time null keep the end
                    // value.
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
                string endTimeStr = endTime.ToString("yyyy-MM-dd") + " 23:59:59";
                paras.Add(new SqlParameter("@endDate", endTimeStr));
            }

            //供应商编码
            if (conditions.ContainsKey("sup_no") &&
                !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // Bound without a %, unlike branch numbers in the branch reports, so supplier
                // matching is exact.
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
