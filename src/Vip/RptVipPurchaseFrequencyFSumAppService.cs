/*
 * Builds one report row for VIP purchase frequency: the average number of distinct sale flows per
 * VIP card, and how many cards sit at or above that average versus below it. GetSqlString
 * assembles one filter fragment (date bounds plus branch or card-type scope) and substitutes it
 * into all three subqueries, so the average and both counts cover the same sales. GetParams must
 * supply @beginDate and @endDate under exactly the same conditions that make GetSqlString
 * reference them. GetSumSqlString and GetDefaultSort give the base report class its totals
 * expression and ordering, and the DTO mirrors the result columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System.Text;
using System.Data.SqlClient;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    // 消费频次客户数
    public class RptVipPurchaseFrequencyFSumAppService : BaseReportAppService<RptVipPurchaseFrequencyFSumDTO>
    {
        /// <summary>
        /// Card-type scope provider. Its result overrides branch-based scoping whenever it is
        /// non-empty.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipPurchaseFrequencyFSumAppService()
        {
            // The constructor creates its own VipSettingService, so there is no way to supply a
            // different implementation.
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// For example, 4 cards with 10 distinct flows give num_freq 2.50. A card with 3 flows then
        /// counts in num_card_g and a card with 2 flows counts in num_card_d. With no matching
        /// sales, the CASE returns 0 instead of dividing by zero.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // [.消费频次.SQL] 
            string initsql = @"
                  SELECT x.num_freq,
                        (SELECT COUNT( 1) FROM (SELECT COUNT(DISTINCT a.flow_no) AS vip_buynum
                         FROM t_rm_saleflow a with(nolock),
                         t_rm_vip_info v with(nolock)
                         WHERE a.card_id = v.card_id 
                           and a.card_id IS NOT NULL
                 	      AND a.card_id <>''
                           {0}
                           --AND a.oper_date >='2018-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
                           GROUP BY a.card_id) AS cr WHERE cr.vip_buynum>=x.num_freq
                 	    ) AS num_card_g,
                 		 (SELECT COUNT( 1) FROM (SELECT COUNT(DISTINCT a.flow_no) AS vip_buynum
                         FROM t_rm_saleflow a with(nolock),
                         t_rm_vip_info v with(nolock)
                         WHERE 
                           a.card_id = v.card_id
                           and a.card_id IS NOT NULL
                 	       AND a.card_id <>''
                           {0}
                           --AND a.oper_date >='2018-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
                           GROUP BY a.card_id) AS cr WHERE cr.vip_buynum<x.num_freq
                 	    ) AS num_card_d
                 
                 FROM (
                 SELECT num_card_id,
                        ISNULL(num_card_gm,0) as num_card_gm,
                 	   (case num_card_id when 0 then 0 else (cast(num_card_gm as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) as num_freq
                 FROM
                 (
                 SELECT 
                        COUNT(DISTINCT a.card_id) AS num_card_id,
                 	   COUNT(DISTINCT a.flow_no) AS num_card_gm
                 FROM t_rm_saleflow a WITH(nolock),
                      t_rm_vip_info v with(nolock)
                 WHERE 
                     a.card_id = v.card_id
                     and a.card_id IS NOT NULL
                 	 AND a.card_id <>''
                      {0}
                      --AND a.oper_date >='2018-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
                 ) f
                 ) x";

            // Every fragment starts with AND, so the result can be appended directly after the
            // fixed card_id checks in each WHERE clause.
            StringBuilder stb = new StringBuilder();
            // This test must match the one in GetParams. Otherwise the SQL references a parameter
            // that was never added.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                stb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                stb.Append(" AND a.oper_date <= @endDate ");
            }

            // The granted branch list is placed verbatim into IN lists and equality comparisons
            // below.
            string grantbranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

            // When currentOperId is "1001", no scope filter is added and only the date bounds
            // apply.
            if (currentOperId != "1001")
            {
                // A non-empty value is a list that goes straight into "card_type in (...)". An
                // empty value falls back to branch scoping.
                string ivmba = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // 区域登录
                    // 看到所经营或覆盖的门店
                    if (!string.IsNullOrEmpty(ivmba))
                    {
                         // The card-type restriction replaces branch filtering entirely for this
                         // login.
                         stb.Append(" and v.card_type in (" + ivmba + ") ");
                    }
                    else
                    {
                        // An empty grant list appends "1=2", so every subquery matches nothing and
                        // the report returns zero counts.
                        if (!string.IsNullOrEmpty(grantbranchs))
                            stb.Append(" AND left(a.branch_no,4) IN(" + grantbranchs + ")");
                        else
                            stb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // 门店
                    if (!string.IsNullOrEmpty(ivmba))
                    {
                        stb.Append(" and v.card_type in (" + ivmba + ") ");
                    }
                    else
                    {
                        // Trade type "1" takes the branch-header lookup path. Any other value
                        // filters on v.isviponly.
                        if (currentBranchTradeType == "1")
                        {
                            // IsVipOnly is read without a ContainsKey check, so the indexer throws
                            // KeyNotFoundException if the caller omits it.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // 经营范围内客户 AND （ 直供(v.isviponly='0') or （非直供（左4门店代码是v.branch_no管理门店或左4门店代码等于v）））
                                stb.Append(" AND ( v.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantbranchs + " or (trade_type = '1' and branch_no =" + grantbranchs + ") ) )");
                            }
                            else
                            {
                                // 非直供 AND （左4门店代码是v.branch_no管理门店或左4门店代码等于v）
                                stb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantbranchs + " or (trade_type = '1' and branch_no =" + grantbranchs + ") )");
                            }
                        }
                        else
                        {
                            // 如果是直供，自营门店只能看t_rm_vip_info.isviponly=’0’
                            // 如果是非直供门店，只能看左4门店代码等于该门店的数据
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                stb.Append(" AND v.isviponly='0'");
                            }
                            else
                            {
                                stb.Append(" AND v.isviponly='1'");
                                // The isviponly='1' cards are further limited to sales whose first
                                // four branch characters are in the granted list.
                                stb.Append(" AND left(a.branch_no,4) IN(" + grantbranchs + ")");
                            }
                        }
                    }
                }
            }

            // An empty builder yields an empty string, so {0} vanishes and only the card_id checks
            // remain.
            string s = stb.Length > 0 ? stb.ToString() : "";
            // string.Format fills all three {0} placeholders with the same fragment. The SQL text
            // contains no other braces, so formatting does not fail.
            string sql = string.Format(initsql, s);

            return sql;
        }

        /// <summary>
        /// Refers to the num_card_g and num_card_d columns produced by GetSqlString.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(num_card_g) AS num_card_g,sum(num_card_d) as num_card_d";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to null, the parameter falls back to 1900-01-01 rather
                // than being omitted.
                DateTime? begindate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dt1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begindate.HasValue) dt1 = begindate.Value;
                param.Add(new SqlParameter("@beginDate", dt1)); // 开始时戳
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? enddate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback used when the end token converts to null.
                DateTime dt_end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (enddate.HasValue)
                {
                    // When the end date is today or later and a time was passed in, that time
                    // becomes the upper bound. Sales recorded after it are excluded.
                    if (DateTime.Compare(enddate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    { // 当天查询结果，令结束时戳为服务器时间
                        dt_end = time.Value;
                    }
                    else
                    { // 结束时戳为23:59:59
                        // Adding 23:59:59 assumes a midnight value. For example, a date-only input
                        // of midnight becomes 23:59:59 the same day, so sales throughout that day
                        // are included.
                        dt_end = enddate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@endDate", dt_end)); // 结束时戳
            }

            return param;
        }

        protected override string GetDefaultSort()
        {
            // Sorts by the average frequency, highest first. The query yields a single row, so
            // this has little effect here.
            return "num_freq desc";
        }
    }

    #region DTO

    /// <summary>
    /// Property names match the SQL column aliases so results can map onto them by name.
    /// </summary>
    public class RptVipPurchaseFrequencyFSumDTO : BaseReportDTO
    {
        // 频率
        public decimal? num_freq { get; set; }
        // 不低于平均频次的会员数
        public int num_card_g { get; set; }
        // 低于平均频次的会员数
        public int num_card_d { get; set; }
    }

    #endregion
}
