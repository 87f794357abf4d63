/*
 * Builds a per-branch member purchase-frequency report, with branches grouped by the first four
 * characters of their number. GetSqlString turns request conditions and the operator's permissions
 * into one WHERE fragment, which goes into every {0} slot of a fixed template. GetParams provides
 * the parameters that fragment names, under the same tests. For each branch group, the query
 * divides distinct sale flows by distinct cards to get num_freq, then counts the cards at or above
 * that average and below it.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 门店购买频次统计
    /// </summary>
    public class RptVipPurchaseFrequencyFBranchSumAppService : BaseReportAppService<RptVipPurchaseFrequencyFBranchSumDTO>
    {
        /// <summary>
        /// 会员系统配置服务
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// The settings service is built directly and is used only to fetch the card types visible
        /// to the operator.
        /// </summary>
        public RptVipPurchaseFrequencyFBranchSumAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Returns the SQL text with filters spliced in; values for dates and branch remain
        /// parameters that GetParams must supply.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // f counts distinct cards and distinct flows per branch prefix. For example, 40 flows
            // over 16 cards give num_freq 2.50, and 0 cards give 0. Each correlated subquery
            // regroups by prefix and card, then counts cards with at least num_freq flows
            // (num_card_g) or fewer (num_card_d). The inner join to t_bd_branch_info drops
            // prefixes that have no matching branch row.
            string tempSqlString = @"
       select   i.branch_no,i.branch_name,
        x.num_freq as num_freq,
       (SELECT COUNT( 1) FROM (SELECT LEFT(a.branch_no,4) AS branch_no,COUNT(DISTINCT a.flow_no) AS vip_buynum
        FROM t_rm_saleflow a with(nolock),
             t_rm_vip_info v with(nolock)
        WHERE a.card_id = v.card_id
          and a.card_id IS NOT NULL
	      AND a.card_id <>''
          {0}
          --AND a.oper_date >='2018-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
          GROUP BY LEFT(a.branch_no,4),a.card_id) AS cr WHERE cr.branch_no=x.branch_no and cr.vip_buynum>=x.num_freq
	    ) AS num_card_g,
		 (SELECT COUNT( 1) FROM (SELECT LEFT(a.branch_no,4) AS branch_no,COUNT(DISTINCT a.flow_no) AS vip_buynum
        FROM t_rm_saleflow a with(nolock),
             t_rm_vip_info v with(nolock)
        WHERE a.card_id = v.card_id
          and a.card_id IS NOT NULL
	      AND a.card_id <>''
          {0}
          --AND a.oper_date >='2018-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
          GROUP BY LEFT(a.branch_no,4),a.card_id) AS cr WHERE cr.branch_no=x.branch_no AND cr.vip_buynum<x.num_freq
	    ) AS num_card_d
        
        FROM (
        SELECT f.branch_no,
               num_card_id,
               ISNULL(num_card_gm,0) as num_card_gm,
        	   (case num_card_id when 0 then 0 else (cast(num_card_gm as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) as num_freq
        FROM
        (
        SELECT LEFT(a.branch_no,4) AS branch_no,
               COUNT(DISTINCT a.card_id) AS num_card_id,
        	   COUNT(DISTINCT a.flow_no) AS num_card_gm
        FROM t_rm_saleflow a WITH(nolock),
             t_rm_vip_info v with(nolock)
        WHERE a.card_id = v.card_id
             and a.card_id IS NOT NULL
        	 AND a.card_id <>''
             {0}
             --AND a.oper_date >='2018-04-05 00:00:00' AND a.oper_date<='2018-07-24 23:59:59'
        	 GROUP BY LEFT(a.branch_no,4)
        ) f
        ) x,
        t_bd_branch_info i
        WHERE x.branch_no=i.branch_no";
            // Fragments start with AND and use the aliases a and v, which are defined in each
            // query that receives {0}.
            StringBuilder where = new StringBuilder();

            // The date placeholders are added only for non-blank values, exactly where GetParams
            // adds the matching parameters.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date <= @endDate ");
            }
            // This is a prefix match on the full branch number, since GetParams appends % to the
            // value.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.branch_no LIKE @branch_no");
            }
            //获取有权限的门店
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            #region 全程分公司可看到的会员卡业态设置
            // Operator 1001 bypasses every permission fragment below.
            if (currentOperId != "1001")
            {
                // The configured card-type list is inserted as-is into IN(...). An empty result
                // switches to the branch-based rules.
                String vipTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                //权限判定
                if (currentBranchNo == "0000" && isAreaLogin)  //总部用户并且是区域登陆
                {
                    //是否设置有针对区域管理的卡类型?
                    if (!string.IsNullOrEmpty(vipTypes))
                    {
                        where.Append(" and v.card_type in (" + vipTypes + ") ");
                    }
                    else
                    {
                        // With neither card types nor granted branches, AND 1=2 returns no rows
                        // rather than all of them.
                        if (!string.IsNullOrEmpty(grantBranch)) where.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")"); else where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")  //非总部员工
                {
                    //如果系统门店管理的会员类型设置有的话，会员就不分通用还是专用的了。通用卡对所有门店都可见
                    if (!string.IsNullOrEmpty(vipTypes))
                    {
                        where.Append(" and v.card_type in (" + vipTypes + ") ");
                    }
                    else //否则才考虑门店业态
                    {
                        // This applies only outside branch 0000 when no card types are configured.
                        // Branch 0000 without area login gets no permission filter.
                        if (currentBranchTradeType == "1")       //商超，只能看到本门店的
                        {
                            // This path requires an IsVipOnly condition. "0" adds general cards
                            // from anywhere to the rows of branches headed by, or being, the
                            // granted branch. Any other value keeps only those branches.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")            //不设置过滤通用卡
                            {
                                where.Append(" AND ( v.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                            }
                            else //设置过滤通用卡
                            {
                                where.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                        }
                        else
                        {
                            // For other trade types, "0" limits rows to general cards, while any
                            // other value limits them to branch-only cards within the granted
                            // branches.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")  //不设置过滤通用卡
                            {
                                where.Append(" AND v.isviponly='0'");
                            }
                            else //设置过滤通用卡
                            {
                                where.Append(" AND v.isviponly='1'");
                                where.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                    }
                }
            }
            #endregion

            // With no conditions, nothing is added to the template's fixed filters.
            string whereString = where.Length > 0 ? where.ToString() : "";

            // The same filter text fills all three {0} slots, keeping the average and both counts
            // consistent. Any other brace in the template would break string.Format.
            string sqlString = string.Format(tempSqlString, whereString);
            return sqlString;
        }

        /// <summary>
        /// The totals row sums the two member counts only.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(num_card_g) AS num_card_g,sum(num_card_d) as num_card_d";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that converts to null keeps the earliest fallback, so no lower
                // bound is effectively applied.
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime val = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                    val = (DateTime)date;
                paraList.Add(new SqlParameter("@beginDate", val));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime val = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    DateTime today = DateTime.Now;
                    // For an end date of today or later, with a caller time given, that time is
                    // the bound. Otherwise the bound is the chosen day at 23:59:59.
                    if (DateTime.Compare((DateTime)date, today.Date) >= 0 && time != null)
                    {
                        val = (DateTime)time;
                    }
                    else
                    {
                        val = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paraList.Add(new SqlParameter("@endDate", val));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The appended % makes "0001" match every branch number beginning "0001".
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return paraList;
        }


        /// <summary>
        /// Branches with the highest average purchases per card come first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "num_freq desc";
        }
    }
    /// <summary>
    /// 门店购买频次统计的DTO
    /// </summary>
    public class RptVipPurchaseFrequencyFBranchSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 频次
        /// </summary>
        public decimal? num_freq { get; set; }
        /// <summary>
        /// 大于等于频次的会员数
        /// </summary>
        public int num_card_g { get; set; }
        /// <summary>
        /// 小于频次的会员数
        /// </summary>
        public int num_card_d { get; set; }
    }
}
