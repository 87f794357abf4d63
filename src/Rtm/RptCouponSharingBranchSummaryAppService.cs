/*
 * Builds the per-branch coupon-sharing summary query for the base report service. GetSqlString
 * fills the WHERE slot of a grouped query over gift-certificate preferential flows, and GetParams
 * supplies the matching SQL parameters. GetSumSqlString and GetDefaultSort give the totals
 * expression and the default ordering. Both condition builders test each key the same way, so
 * every @name placed in the SQL gets exactly one parameter.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    #region 应用服务

    public class RptCouponSharingBranchSummaryAppService : BaseReportAppService<RptCouponSharingBranchSummaryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // share_amt adds share_rate times the amount when share_type is '2', or share_rate
            // alone when it is '1': an amount of 50 at rate 0.1 adds 5 under '2' but 0.1 under
            // '1'. Other types, or flows with no usebranch row for that branch, yield NULL, which
            // SUM skips. ISNULL turns an all-NULL sum into 0.00.
            var sqlBasic = @" 
                     select p.branch_no,bi.branch_name,count(p.flow_no) use_count,
ISNULL(sum(p.preferential_amt),0.00) use_amt,
ISNULL(sum(case b.share_type when '2' then p.preferential_amt*u.share_rate when '1' then u.share_rate end),0.00) share_amt 
from t_rm_giftcert_preferentialflow p
left join t_rm_gift_certificate c on c.giftcert_no = p.giftcert_no
left join t_rm_giftcert_baseinfo b on b.cert_code = c.cert_code
left join t_rm_giftcert_usebranch u on u.cert_code = c.cert_code and u.branch_no = p.branch_no
left join t_bd_branch_info bi on bi.branch_no = p.branch_no
{0}
group by p.branch_no,bi.branch_name";
            var wheres = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wheres.Append(" AND p.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wheres.Append(" AND p.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                wheres.Append(" AND p.branch_no LIKE @branch_no");
            }

            // The fragment from GrantByBranch is appended after the AND clauses, so it must be
            // empty or begin with AND to fit after WHERE 1=1.
            var whereByBranch = GrantByBranch("p", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            wheres.Append(whereByBranch);

            // 1=1 lets every fragment start with AND. With no filters and an empty grant fragment,
            // no WHERE is emitted.
            var whereStr = (wheres.Length > 0 ? string.Format(" WHERE 1=1 {0}", wheres.ToString()) : "");      

            var sqlString = string.Format(sqlBasic, whereStr);
            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            var baseSql = "SUM(use_count) AS use_count,SUM(use_amt) AS use_amt,SUM(share_amt) AS share_amt "; ;
            return baseSql;
        }

        protected override string GetDefaultSort() {
            return "branch_no"; 
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramsList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A begin value that does not convert to a date falls back to the year-1900
                // default. Any time of day is dropped and replaced by 00:00:00.
                DateTime d1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    d1 = beginDate.Value;
                var beginDateStr = d1.ToString("yyyy-MM-dd") + " 00:00:00";

                paramsList.Add(new SqlParameter("@beginDate", beginDateStr));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime d1 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with time supplied, uses time's day instead.
                    // The exception is an end date still before the current moment, such as today
                    // at a passed hour, which keeps its own day. Earlier end dates are used as
                    // given, and a null one falls back to the year-9999 default. Every path closes
                    // the day at 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue) //比当前时间还要大
                    {
                        d1 = time.Value;
                        if (DateTime.Compare(endDate.Value, DateTime.Now) < 0)
                        {
                            d1 = endDate.Value;
                        }
                    }
                    else
                    {
                        d1 = endDate.Value;
                    }
                }
                var endDateStr = d1.ToString("yyyy-MM-dd") + " 23:59:59";

                paramsList.Add(new SqlParameter("@endDate", endDateStr));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix match: 01 matches both 01 and 0102.
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return paramsList;
        }
    }
    #endregion
}
