/*
 * Builds a one-row VIP spend report: the overall average amount per purchase, and how many member
 * cards spend at least that much per purchase and how many spend less. GetSqlString builds one
 * filter string from the date range, the operator's granted branches, the card types and the
 * IsVipOnly flag. It puts that filter into all three sale-flow subqueries, so the average and both
 * counts draw on the same rows. GetParams supplies @beginDate and @endDate under the same
 * emptiness checks that decide whether those placeholders appear in the SQL.
 */
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Text;
using System;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipCustomerPriceAnalysisCustomerPriceAppService : BaseReportAppService<RptVipCustomerPriceAnalysisCustomerPriceDTO>
    {
        /// <summary>
        /// Created directly in the constructor and used only to fetch the card-type list that can
        /// replace the branch filter.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipCustomerPriceAnalysisCustomerPriceAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        #region Private 方法
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query f has aggregates and no GROUP BY, so d is always one row. In it,
            // num_freq is the total amount divided by the number of distinct flows. For example,
            // 1000 over 8 flows gives 125. A card with 300 over 2 flows averages 150 and falls in
            // num_card_g; a card with 100 over 1 flow falls in num_card_d. sell_way 'A' adds
            // sale_money, 'B' subtracts it, and any other value adds 0. A zero divisor yields 0
            // instead of a division error.
            string sql = @"
                SELECT d.num_freq,
                       (SELECT COUNT(1) FROM (
                SELECT (case vip_buynum when 0 then 0 else (cast(vip_buyamount as numeric(16,2))/cast(vip_buynum as numeric(16,2))) end ) as num_vip
                FROM (
                SELECT ISNULL(COUNT(DISTINCT a.flow_no),0) AS vip_buynum,
                       ISNULL(SUM(CASE a.sell_way WHEN 'A' THEN sale_money WHEN 'B' THEN -sale_money WHEN 'C' THEN 0 ELSE 0 end),0) AS vip_buyamount
                	   FROM t_rm_saleflow a WITH(nolock)
                       ,dbo.t_rm_vip_info v WITH(nolock)
                 WHERE  
                   a.card_id IS NOT null
                   AND a.card_id = v.card_id
                   {0}--AND a.oper_date >='2014-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
                   GROUP BY a.card_id
                ) b
                ) as cr WHERE cr.num_vip>=d.num_freq) AS num_card_g,
                	   (SELECT COUNT(1) FROM (
                SELECT (case vip_buynum when 0 then 0 else (cast(vip_buyamount as numeric(16,2))/cast(vip_buynum as numeric(16,2))) end ) as num_vip
                FROM (
                SELECT ISNULL(COUNT(DISTINCT a.flow_no),0) AS vip_buynum,
                       ISNULL(SUM(CASE a.sell_way WHEN 'A' THEN sale_money WHEN 'B' THEN -sale_money WHEN 'C' THEN 0 ELSE 0 end),0) AS vip_buyamount
                	   FROM t_rm_saleflow a WITH(nolock)
                       ,dbo.t_rm_vip_info v WITH(nolock)
                 WHERE  
                   a.card_id IS NOT null
                   AND a.card_id = v.card_id
                   {0}--AND a.oper_date >='2014-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
                   GROUP BY a.card_id
                ) b
                ) as cr WHERE cr.num_vip<d.num_freq) AS num_card_d
                            FROM (
                SELECT  
                		(case num_card_gm when 0 then 0 else (cast(num_card_amount as numeric(16,2))/cast(num_card_gm as numeric(16,2))) end ) as num_freq
                		FROM (
                SELECT COUNT(DISTINCT a.card_id) AS num_card_id,--会员数
                       COUNT(DISTINCT a.flow_no) AS num_card_gm,--总购买次数
                	   sum(CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -a.sale_money WHEN 'C' THEN 0 ELSE 0 end) AS num_card_amount--总购买金额
                	   FROM t_rm_saleflow  a WITH(nolock)
                       ,dbo.t_rm_vip_info v WITH(nolock)
                 WHERE  
                   a.card_id IS NOT null
                   AND a.card_id = v.card_id
                   {0}--AND a.oper_date >='2014-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
                 ) f
                ) d";

            StringBuilder sb = new StringBuilder();
            // The check must match the one in GetParams; otherwise the SQL would reference
            // @beginDate without a parameter for it.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate ");
            }
            // Fetched before the operator check, but only used in the restricted branches below.
            var branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

            #region 限制机构权限
            // For currentOperId "1001" nothing beyond the dates is appended, so every member
            // card's sales are counted.
            if (currentOperId != "1001")
            {
                string cardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // When a card-type list exists, it takes the place of the branch filter. Without
                // one, sales are limited to branches whose first four characters of branch_no are
                // in branchNo. An empty branchNo appends 1=2, which returns no flows, so both
                // counts are 0.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    //区域总店登录
                    if (!string.IsNullOrEmpty(cardType))
                    {
                        sb.Append(" and v.card_type in (" + cardType + ") ");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(branchNo))
                            sb.Append(" AND left(a.branch_no,4) IN(" + branchNo + ")");
                        else
                            sb.Append(" AND 1=2");
                    }

                }
                else
                {
                    // When currentBranchNo is "0000" but isAreaLogin is false, no branch or card
                    // condition is added at all.
                    if (currentBranchNo != "0000")
                    {

                        // As in the area case, a non-empty card-type list overrides all branch and
                        // IsVipOnly filtering.
                        if (!string.IsNullOrEmpty(cardType))
                        {
                            sb.Append(" and v.card_type in (" + cardType + ") ");
                        }
                        else
                        {
                            // In this and the following branch, conditions must contain IsVipOnly,
                            // because it is read without a ContainsKey check. Here branchNo is
                            // concatenated after "=", not inside IN.
                            if (currentBranchTradeType == "1")
                            {
                                //如果为超市，需要查询出档口会员，未勾选单店会员
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //查询店下的自身会员和店下的档口会员(查询档口)，过滤掉店下单店会员
                                    sb.Append(" AND ( v.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                        + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") ) )");
                                }
                                else
                                {
                                    //查询下辖门店和档口(查询档口)
                                    sb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                        + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, "0" limits results to cards with
                                // isviponly '0' without a branch restriction. Any other value
                                // requires isviponly '1' and a granted branch.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //未勾选单店会员，查询多店会员
                                    sb.Append(" AND v.isviponly='0'");
                                }
                                else
                                {
                                    //如果勾选了单店会员，查询下辖门店的单店会员
                                    sb.Append(" AND v.isviponly='1'");
                                    sb.Append(" AND left(a.branch_no,4) IN(" + branchNo + ")");
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // An empty builder leaves the {0} slots blank, so only the card_id join conditions
            // remain.
            string joinSql = sb.Length > 0 ? sb.ToString() : "";
            var formatSql = string.Format(sql, joinSql);
            return formatSql;
        }

        /// <summary>
        /// d produces one row, so these sums equal that row's two counts.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(num_card_g) AS num_card_g,sum(num_card_d) as num_card_d";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Applies only when the string is non-empty but ToObject<DateTime?> yields null.
                // The range then starts unbounded from the early default.
                DateTime beginParam = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginParam = beginDate.Value;
                }
                listParams.Add(new SqlParameter("@beginDate", beginParam));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Starts with a far-future default, used when the value converts to null.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endParam = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later, with time supplied, uses time instead of the
                    // day's end. Otherwise the end date is pushed to 23:59:59 of that day, so
                    // sales on the last day are included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endParam = time.Value;
                    }
                    else
                    {
                        endParam = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                listParams.Add(new SqlParameter("@endDate", endParam));
            }
            return listParams;
        }
        protected override string GetDefaultSort()
        {
            // The single result row makes this order matter only for the base class's expected
            // sort text.
            return "num_freq asc";
        }
        #endregion
    }
}
