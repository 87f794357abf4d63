/*
 * Builds the SQL text and parameters for a member spend report with one row per calendar month of
 * oper_date. For each month, num_freq is net sale money divided by distinct flow_no count over
 * sales whose card has a member row. The query then counts cards whose own money per flow in that
 * month is at or above it (num_card_g) or below it (num_card_d). A card that buys in several
 * months is counted once in each of them. GetSqlString builds one filter from the request and the
 * operator's scope, and GetParams binds the @ names it uses, so their condition tests must stay
 * identical.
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
    public class RptVipCustomerPriceAnalysisCustomerPriceMonthSumAppService : BaseReportAppService<RptVipCustomerPriceAnalysisCustomerPriceMonthSumDTO>
    {
        /// <summary>
        /// Member settings service; a non-empty card type list from it replaces the branch-based
        /// scope rules.
        /// </summary>
        private EVMETOR.ESHOP5.Domain.Vip.Contract.IVipSettingService _sysVipSet;

        public RptVipCustomerPriceAnalysisCustomerPriceMonthSumAppService()
            : base()
        {

            this._sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }
        /// <summary>
        /// Style 120 renders oper_date as yyyy-mm-dd, and SUBSTRING keeps its first seven
        /// characters, so every sale is keyed by yyyy-mm. Example: in one month, card X spends 100
        /// and 150 on two flows and card Y spends 50 on one. num_freq is 300/3 = 100, X (125)
        /// counts in num_card_g and Y (50) in num_card_d. Sell way A adds money, B subtracts it and
        /// any other value adds zero.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The filter fills all three {0} slots; alias v is joined in each of them.
            string sql = @"
        SELECT b.vip_month,
	    b.num_freq,
	    (SELECT COUNT(1) FROM (SELECT b.vip_month,(case vip_buynum when 0 then 0 else (cast(vip_buyamount as numeric(16,2))/cast(vip_buynum as numeric(16,2))) end ) as num_vip
		FROM(
         SELECT 
               SUBSTRING(convert(varchar(10),a.oper_date,120),1,7) as vip_month,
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
           GROUP BY SUBSTRING(convert(varchar(10),a.oper_date,120),1,7),a.card_id
        ) b) AS cr WHERE cr.vip_month=b.vip_month AND cr.num_vip>=b.num_freq) AS num_card_g,
       (SELECT COUNT(1) FROM (SELECT b.vip_month,(case vip_buynum when 0 then 0 else (cast(vip_buyamount as numeric(16,2))/cast(vip_buynum as numeric(16,2))) end ) as num_vip
		FROM(
           SELECT 
                 SUBSTRING(convert(varchar(10),a.oper_date,120),1,7) as vip_month,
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
             GROUP BY SUBSTRING(convert(varchar(10),a.oper_date,120),1,7),a.card_id
          ) b) AS cr WHERE cr.vip_month=b.vip_month AND cr.num_vip<b.num_freq) AS num_card_d
          FROM (
          SELECT  f.vip_month,
          		ISNULL(f.num_card_id,0) AS num_card_id,
          		ISNULL(f.num_card_gm,0) AS num_card_gm,
          		(case num_card_gm when 0 then 0 else (cast(num_card_amount as numeric(16,2))/cast(num_card_gm as numeric(16,2))) end ) as num_freq
          		FROM (
          SELECT SUBSTRING(convert(varchar(10),a.oper_date,120),1,7)  as vip_month,
                 COUNT(DISTINCT a.card_id) AS num_card_id,--会员数
                 COUNT(DISTINCT a.flow_no) AS num_card_gm,--总购买次数
          	   sum(CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -a.sale_money WHEN 'C' THEN 0 ELSE 0 end) AS num_card_amount--总购买金额
          	   FROM t_rm_saleflow  a WITH(nolock)
          	   ,dbo.t_rm_vip_info v WITH(nolock)
           WHERE  
             a.card_id IS NOT null
             AND a.card_id = v.card_id
             {0}
             --AND a.oper_date >='2018-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
             --AND a.branch_no LIKE '%%'
             GROUP BY SUBSTRING(convert(varchar(10),a.oper_date,120),1,7)
           ) f
           ) AS b";

            StringBuilder sb = new StringBuilder();

            // Each clause is added only for a present, non-blank key, and GetParams repeats the
            // test so every @ name is bound.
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
                // This still narrows the sales by branch prefix even though no branch column is
                // output.
                sb.Append(" AND a.branch_no LIKE @branch_no");
            }

            string grantBranchNoList = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            // Operator 1001 gets no scope clause, and neither does branch 0000 without area login.
            if (currentOperId != "1001")
            {
                // A non-empty result is inlined as raw SQL into an IN list on v.card_type and
                // skips the branch rules.
                var strVipManageByAreaActive = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(strVipManageByAreaActive))
                    {
                        sb.Append(" and v.card_type in (" + strVipManageByAreaActive + ") ");
                    }
                    else
                    {
                        // With no granted branches, AND 1=2 empties every subquery and no month
                        // rows come back.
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
                        // or the branch equal to it when that branch has trade_type 1; both tests
                        // use =.
                        if (currentBranchTradeType == "1")
                        {
                            // IsVipOnly is read without a ContainsKey check, so the request must
                            // carry it on this path or the lookup throws. 0 also admits any card
                            // with isviponly 0.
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
                            // Other trade types with IsVipOnly 0 keep cards with isviponly 0 from
                            // any branch.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sb.Append(" AND v.isviponly='0'");
                            }
                            else
                            {
                                // Otherwise the card must have isviponly 1 and the sale must be in
                                // a granted branch.
                                sb.Append(" AND v.isviponly='1'");
                                sb.Append(" AND left(a.branch_no,4) IN(" + grantBranchNoList + ")");
                            }
                        }
                    }
                }
            }


            var where = sb.Length > 0 ? sb.ToString() : "";
            // All three queries join v as an inner join, so the average and both counts cover the
            // same card set. Any literal brace added to the SQL would need doubling for Format.
            var sql2 = string.Format(sql, where);
            return sql2;
        }

        /// <summary>
        /// Only the two counts are totalled; vip_month and num_freq stay out.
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
                // A begin date that converts to null binds this fixed floor; a null end date keeps
                // the far-future ceiling below.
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
                        // Example: a past end date becomes that day at 23:59:59, while today's
                        // date becomes time when that is given.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed and given a trailing %, making a prefix match on branch_no.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // Months with the lowest average come first.
            return "num_freq asc";
        }
    }

    #region DTO
    public class RptVipCustomerPriceAnalysisCustomerPriceMonthSumDTO : BaseReportDTO
    {

        /// <summary>
        /// Month text in yyyy-mm form, taken from oper_date.
        /// </summary>
        public string vip_month { get; set; }

        /// <summary>
        /// Net money per distinct flow in the month; 0 when the flow count is 0.
        /// </summary>
        public decimal? num_freq { get; set; }

        /// <summary>
        /// Cards at or above num_freq that month; num_card_d counts cards strictly below it.
        /// </summary>
        public int num_card_g { get; set; }

        public int num_card_d { get; set; }

    }
    #endregion
}
