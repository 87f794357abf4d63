/*
 * Builds the SQL text and parameters for a member spend report with one row per branch. A branch
 * is the first four characters of a sale's branch_no, and it must equal a branch_no in
 * t_bd_branch_info to appear. For each branch, num_freq is net sale money divided by the number of
 * distinct flow_no values. The query then counts member cards whose own money per flow is at or
 * above that figure (num_card_g) or below it (num_card_d). GetSqlString builds one filter from the
 * request and the operator's scope, and GetParams binds the @ names in it, so both methods must
 * test the conditions the same way.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipCustomerPriceAnalysisCustomerPriceBranchAppService : BaseReportAppService<RptVipCustomerPriceAnalysisCustomerPriceBranchDTO>
    {
        /// <summary>
        /// Member settings service; when the card type list it returns is non-empty, that list
        /// replaces the branch-based scope rules below.
        /// </summary>
        private EVMETOR.ESHOP5.Domain.Vip.Contract.IVipSettingService _sysVipSet;
        public RptVipCustomerPriceAnalysisCustomerPriceBranchAppService()
            : base()
        {

            this._sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }

        /// <summary>
        /// Worked example: card X buys twice for 100 and 150 and card Y once for 50 in one branch.
        /// The branch nets 300 over 3 flows, so num_freq is 100. X averages 125 and lands in
        /// num_card_g; Y averages 50 and lands in num_card_d. Sell way A adds sale_money, B
        /// subtracts it and any other value adds zero. A zero flow count gives 0 instead of a
        /// division error.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The filter text is dropped into all three {0} slots, so it applies to the average
            // and to both member counts alike. All three queries join the member table as alias v,
            // so it may refer to v as well as a.
            string sql = @"

       SELECT b.branch_no,
       i.branch_name,
	   b.num_freq,
	   (SELECT COUNT(1) FROM (SELECT branch_no,(case vip_buynum when 0 then 0 else (cast(vip_buyamount as numeric(16,2))/cast(vip_buynum as numeric(16,2))) end ) as num_vip
		FROM(
         SELECT 
               LEFT(a.branch_no,4) AS branch_no,
               ISNULL(COUNT(DISTINCT a.flow_no),0) AS vip_buynum,
               ISNULL(SUM(CASE a.sell_way WHEN 'A' THEN sale_money WHEN 'B' THEN -sale_money WHEN 'C' THEN 0 ELSE 0 end),0) AS vip_buyamount
        	   FROM t_rm_saleflow a WITH(nolock)
        	   ,dbo.t_rm_vip_info v WITH(nolock)
         WHERE  
           a.card_id IS NOT NULL
           AND a.card_id = v.card_id
           {0}
           --AND a.oper_date >='2018-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
           --AND a.branch_no LIKE '%%'
           GROUP BY LEFT(a.branch_no,4),a.card_id
        ) b) AS cr WHERE cr.branch_no=b.branch_no AND cr.num_vip>=b.num_freq) AS num_card_g,
       (SELECT COUNT(1) FROM (SELECT branch_no,(case vip_buynum when 0 then 0 else (cast(vip_buyamount as numeric(16,2))/cast(vip_buynum as numeric(16,2))) end ) as num_vip
		FROM(
           SELECT 
                 LEFT(a.branch_no,4) AS branch_no,
                 ISNULL(COUNT(DISTINCT a.flow_no),0) AS vip_buynum,
                 ISNULL(SUM(CASE a.sell_way WHEN 'A' THEN sale_money WHEN 'B' THEN -sale_money WHEN 'C' THEN 0 ELSE 0 end),0) AS vip_buyamount
          	   FROM t_rm_saleflow a WITH(nolock)
          	   ,dbo.t_rm_vip_info v WITH(nolock)
           WHERE  
             a.card_id IS NOT NULL
             AND a.card_id = v.card_id
             {0}
             --AND a.oper_date >='2018-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
             --AND a.branch_no LIKE '%%'
             GROUP BY LEFT(a.branch_no,4),a.card_id
          ) b) AS cr WHERE cr.branch_no=b.branch_no AND cr.num_vip<b.num_freq) AS num_card_d
          FROM (
          SELECT  f.branch_no,
          		ISNULL(f.num_card_id,0) AS num_card_id,
          		ISNULL(f.num_card_gm,0) AS num_card_gm,
          		(case num_card_gm when 0 then 0 else (cast(num_card_amount as numeric(16,2))/cast(num_card_gm as numeric(16,2))) end ) as num_freq
          		FROM (
          SELECT LEFT(a.branch_no,4) AS branch_no,
                 COUNT(DISTINCT a.card_id) AS num_card_id,--会员数
                 COUNT(DISTINCT a.flow_no) AS num_card_gm,--总购买次数
          	   sum(CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -a.sale_money WHEN 'C' THEN 0 ELSE 0 end) AS num_card_amount--总购买金额
          	   FROM t_rm_saleflow  a WITH(nolock)
          	   LEFT JOIN dbo.t_rm_vip_info v WITH(nolock) ON a.card_id = v.card_id
           WHERE  
             a.card_id IS NOT null
             {0}
             --AND a.oper_date >='2018-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
             --AND a.branch_no LIKE '%%'
             GROUP BY LEFT(a.branch_no,4)
           ) f
           ) AS b,
           dbo.t_bd_branch_info i
           WHERE b.branch_no = i. branch_no";

            StringBuilder sb = new StringBuilder();

            // A key adds its clause only when it is present and non-blank after trimming.
            // GetParams uses the same test, so each @ name in the SQL gets exactly one parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to this value, so this is a prefix match on the full
                // branch_no.
                sb.Append(" AND a.branch_no LIKE @branch_no");
            }

            string grantBranchNoList = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            // Operator 1001 gets no scope clause. Branch 0000 without area login also gets none,
            // since neither inner case matches it.
            if (currentOperId != "1001")
            {
                // A non-empty result is inlined as raw SQL into an IN list on v.card_type.
                var strVipManageByAreaActive = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(strVipManageByAreaActive))
                    {
                        sb.Append(" and v.card_type in (" + strVipManageByAreaActive + ") ");
                    }
                    else
                    {
                        // With no granted branches, AND 1=2 empties every subquery, so the report
                        // returns no rows instead of being unrestricted.
                        if (!string.IsNullOrEmpty(grantBranchNoList))
                            sb.Append(" AND left(a.branch_no,4) IN(" + grantBranchNoList + ")");
                        else
                            sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strVipManageByAreaActive))
                    {
                        sb.Append(" and v.card_type in (" + strVipManageByAreaActive + ") ");
                    }
                    else
                    {
                        // Trade type 1 takes branches whose branch_header equals the grant list,
                        // plus the branch equal to it when that branch has trade_type 1. Both
                        // tests use =, not IN.
                        if (currentBranchTradeType == "1")
                        {
                            // IsVipOnly is read without a ContainsKey check, so on this path the
                            // request must contain it or the dictionary lookup throws.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sb.Append(" AND ( v.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                    + grantBranchNoList + " or (trade_type = '1' and branch_no ="
                                    + grantBranchNoList + ") ) )");
                            }
                            else
                            {
                                sb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                    + grantBranchNoList + " or (trade_type = '1' and branch_no ="
                                    + grantBranchNoList + ") )");
                            }
                        }
                        else
                        {
                            // For other trade types, IsVipOnly 0 keeps only cards with isviponly 0
                            // and applies no branch test.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sb.Append(" AND v.isviponly='0'");
                            }
                            else
                            {
                                // Any other IsVipOnly value needs both isviponly 1 and a sale in a
                                // granted branch.
                                sb.Append(" AND v.isviponly='1'");
                                sb.Append(" AND left(a.branch_no,4) IN(" + grantBranchNoList + ")");
                            }
                        }
                    }
                }
            }


            var where = sb.Length > 0 ? sb.ToString() : "";
            // The outer average query joins v with a LEFT JOIN. Without a filter on v, sales on
            // cards lacking a member row count toward num_freq but toward neither count. Any
            // literal brace added to the SQL would need doubling for Format.
            var sql2 = string.Format(sql, where);
            return sql2;
        }

        /// <summary>
        /// Only the two card counts are summed; num_freq and the branch columns are left out.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(num_card_g) AS num_card_g,sum(num_card_d) as num_card_d";
        }

        /// <summary>
        /// Time, when given, becomes the cut-off for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A begin date that converts to null falls back to this fixed early floor; an end
                // date that converts to null keeps the far-future ceiling below.
                var startTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    startTime = beginDate.Value;
                parameters.Add(new SqlParameter("@beginDate", startTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    //如果选择的时间大于等于今天则使用当前时间为endTime
                    //否则使用当天全部时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        // Example: an end date of yesterday becomes yesterday at 23:59:59. An end
                        // date of today becomes time when that is given, and otherwise also
                        // 23:59:59 of that day.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed and given a trailing %, so 01 matches every branch_no that begins with
                // 01.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // Lowest average first, by the outer select's alias.
            return "num_freq asc";
        }
    }

    #region DTO
    public class RptVipCustomerPriceAnalysisCustomerPriceBranchDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        /// <summary>
        /// Net money per distinct flow for the branch, from a numeric(16,2) division; 0 when the
        /// flow count is 0.
        /// </summary>
        public decimal? num_freq { get; set; }

        /// <summary>
        /// Cards whose own money per flow is at least num_freq; num_card_d counts cards strictly
        /// below it.
        /// </summary>
        public int num_card_g { get; set; }

        public int num_card_d { get; set; }
    }

    #endregion
}
