/*
 * Lists each detail line of approved sheets whose trans_no is 'FB'. Each row shows the branch, a
 * coupon-type label, voucher and certificate numbers, the discount, a share-type label, the rate
 * and the stored share amount. GetSqlString appends optional date, branch and coupon-type clauses
 * to the fixed WHERE. GetParams binds the matching parameters under the same
 * presence-and-non-blank tests. GetSumSqlString and GetDefaultSort refer to columns in that select
 * list.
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
    public class RptSettleSharingBranchDetailAppService : BaseReportAppService<RptSettleSharingBranchDetailDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
                                              string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                              bool isAreaLogin, string currentAreaNo)
        {
            // The query already holds its own WHERE, so each appended clause begins with AND and
            // {0} may be left empty. {0} is the only format item, so braces added here must be
            // doubled. Codes not listed in the CASE expressions give NULL labels.
            string sqlBase = @" 
                     select m.branch_no,bi.branch_name,(case b.cert_type when '0' then '代金券' when '1' then '领用券' when '2' then '折扣券' end) cert_type,
d.voucher_no flow_no,d.giftcert_no,d.preferential_amt,(case d.share_type when '1' then '按固定金额' when '2' then '按比率' end) share_type,d.share_rate,d.share_amt 
from t_fm_recpay_ft_master m
left join t_fm_recpay_ft_detail d on d.sheet_no = m.sheet_no
left join t_rm_gift_certificate c on c.giftcert_no = d.giftcert_no
left join t_rm_giftcert_baseinfo b on b.cert_code = c.cert_code
left join t_bd_branch_info bi on bi.branch_no = m.branch_no
where m.approve_flag = '1' and m.trans_no = 'FB' {0}";
            StringBuilder conditionSql = new StringBuilder();

            //开始时间
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Filters on the master sheet's date, so all lines of one sheet fall in or out of
                // range together.
                conditionSql.Append(" AND m.oper_date >= @beginDate ");
            }
            //结束时间
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND m.oper_date <= @endDate ");
            }
            //门店编码
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % that GetParams adds makes this a prefix match on the branch
                // number.
                conditionSql.Append(" AND m.branch_no LIKE @branch_no");
            }
            //券分类
            if (conditions.ContainsKey("cert_type") &&
                !string.IsNullOrEmpty(conditions["cert_type"].ToObject<string>().Trim()))
            {
                // Tests the raw code b.cert_type, not the label projected under the alias
                // cert_type, so the caller must pass a code such as '0'. With no % bound, the LIKE
                // matches that code exactly.
                conditionSql.Append(" AND b.cert_type LIKE @cert_type");
            }

            // Permission clause built for alias m with "branch_flag", appended after the user
            // filters.
            string grantbybranch = GrantByBranch("m", "branch_flag", conditions, currentOperId, currentBranchNo,currentBranchTradeType, isAreaLogin, currentAreaNo);
            conditionSql.Append(grantbybranch);

            // Only a leading space is added, because the base query already supplies WHERE and the
            // approval and trans_no tests.
            string conditionSqlStr = conditionSql.Length > 0 ? string.Format(" {0}", conditionSql.ToString()) : "";

            string resultSql = string.Format(sqlBase, conditionSqlStr);
            return resultSql;
        }

        protected override string GetSumSqlString()
        {
            // Totals the preferential_amt and share_amt columns over the listed detail lines.
            return "SUM(preferential_amt) AS preferential_amt,SUM(share_amt) AS share_amt ";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Begin becomes 00:00:00 of its day. End becomes 23:59:59 of its day, after being capped
        /// to time's day when it lies on or after today.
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
                    // Example: an end of tomorrow, with time given, is bound as time's date at
                    // 23:59:59. An end of today at midnight is earlier than now, so it stays
                    // today.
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

            //门店编码
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The % suffix gives the prefix match used by the LIKE on m.branch_no.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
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
