/*
 * Summarizes approved sheets whose trans_no is 'FB' by branch. Detail lines sharing a branch,
 * coupon type, share type and share rate fold into one row with summed discount and share amounts.
 * GetSqlString fills the filter slot from the present, non-blank condition keys. GetParams binds
 * the same keys, so the two methods change together. The sum and sort overrides refer to the
 * grouped output columns.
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
    public class RptSettleSharingBranchSummaryAppService : BaseReportAppService<RptSettleSharingBranchSummaryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
                                              string currentOperId, string currentBranchNo, string currentBranchTradeType, 
                                              bool isAreaLogin, string currentAreaNo)
        {
            // Grouping uses the raw codes b.cert_type and d.share_type while the select shows CASE
            // labels over them. Example: two lines with the same branch, type and rate 0.1,
            // discounts 50 and 30 and share_amt 5 and 3, give one row with 80 and 8. A line at
            // another rate forms its own row. Masters whose branch has no row in t_bd_branch_info
            // group under a NULL branch_no.
            string sqlBase = @" 
                     select bi.branch_no,bi.branch_name,(case b.cert_type when '0' then '代金券' when '1' then '领用券' when '2' then '折扣券' end) cert_type,
sum(d.preferential_amt) preferential_amt,(case d.share_type when '1' then '按固定金额' when '2' then '按比率' end) share_type,d.share_rate,sum(d.share_amt) share_amt 
from t_fm_recpay_ft_master m
left join t_fm_recpay_ft_detail d on d.sheet_no = m.sheet_no
left join t_rm_gift_certificate c on c.giftcert_no = d.giftcert_no
left join t_rm_giftcert_baseinfo b on b.cert_code = c.cert_code
--left join t_rm_giftcert_shareset s on s.cert_code = c.cert_code
left join t_bd_branch_info bi on bi.branch_no = m.branch_no
where m.approve_flag = '1' and m.trans_no = 'FB' {0} 
group by bi.branch_no,bi.branch_name,b.cert_type,d.share_type,d.share_rate";
            StringBuilder conditionSql = new StringBuilder();

            //开始时间
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Date and other filters sit in WHERE, so they remove detail lines before grouping
                // rather than filtering the summed rows.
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
                conditionSql.Append(" AND m.branch_no LIKE @branch_no");
            }
            //券分类
            if (conditions.ContainsKey("cert_type") &&
                !string.IsNullOrEmpty(conditions["cert_type"].ToObject<string>().Trim()))
            {
                // Compares the raw code, not the label, and without a % bound it matches the code
                // exactly.
                conditionSql.Append(" AND b.cert_type LIKE @cert_type");
            }

            // Permission clause for alias m with "branch_flag", joined after the user filters
            // inside the existing WHERE.
            string grantbybranch = GrantByBranch("m", "branch_flag", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            conditionSql.Append(grantbybranch);

            // No WHERE 1=1 is needed because the base query starts the WHERE itself; an empty
            // builder leaves the slot blank.
            string conditionSqlStr = conditionSql.Length > 0 ? string.Format(" {0}", conditionSql.ToString()) : "";

            string resultSql = string.Format(sqlBase, conditionSqlStr);
            return resultSql;
        }

        protected override string GetSumSqlString()
        {
            // Adds up the already grouped preferential_amt and share_amt rows into grand totals.
            return "SUM(preferential_amt) AS preferential_amt,SUM(share_amt) AS share_amt ";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Each parameter is bound only when its key passes the same test used in GetSqlString,
        /// keeping placeholders and values matched.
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
                // The year-1900 default applies only when conversion yields null. The bound is
                // forced to the start of its day.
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
                    // An end on or after today, with time given, is cut back to time's day, except
                    // when the end value is already before now. Earlier ends pass through
                    // unchanged.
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
                // % is appended, so branch "01" also selects "0101" and "0102".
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
