/*
 * Builds a per-branch, per-salesman member purchase-frequency report. A purchase is a distinct
 * sale flow number on a member card, and branches are grouped by the first four characters of
 * their number. GetSqlString assembles one WHERE fragment from the request conditions and the
 * operator's permissions, then injects it into all three {0} slots of a fixed SQL template.
 * GetParams supplies the named parameters behind those fragments, so the two methods must stay in
 * step. For each group, the query gives the average purchases per card (num_freq) and counts the
 * cards at or above that average (num_card_g) and below it (num_card_d).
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
    /// 门店总部销售员购买频次统计
    /// </summary>
    public class RptVipPurchaseFrequencyFBranchSaleManSumAppService : BaseReportAppService<RptVipPurchaseFrequencyFBranchSaleManSumDTO>
    {
        /// <summary>
        /// 会员系统配置服务
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// The settings service is created here rather than injected, and GetSqlString only uses it
        /// to look up the card types the operator may see.
        /// </summary>
        public RptVipPurchaseFrequencyFBranchSaleManSumAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Returns the finished SQL text with the filter already spliced in; the date, branch and
        /// salesman values stay as @-parameters that GetParams must supply.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query f groups sale flows by LEFT(branch_no,4) and salesman and counts
            // distinct cards and distinct flows. x divides these to get num_freq, with a zero card
            // count giving 0. For example, 30 flows over 12 cards give 2.50. The two correlated
            // subqueries then regroup per card within the same branch prefix and salesman and
            // count cards whose flow count is at least num_freq (a 3-flow card) or below it (a
            // 2-flow card). A missing sale_id becomes '', so cards without a salesman form their
            // own group.
            string tempSqlString = 
                
                @"
                SELECT x.branch_no,x.sale_id,x.num_freq,
                       i.branch_name,
                	   s.sale_name,
                       (SELECT COUNT( 1) FROM (SELECT 
                     LEFT(a.branch_no,4) AS branch_no,
                	 ISNULL(v.sale_id,'') AS sale_id,
                	 COUNT(DISTINCT a.flow_no) AS by_num
  ,a.card_id
                FROM t_rm_saleflow a WITH(nolock),
                     t_rm_vip_info v WITH(nolock)
                WHERE a.card_id IS NOT NULL
                      AND a.card_id<>''  AND a.card_id=v.card_id
                      {0}                	  
                	  GROUP BY LEFT(a.branch_no,4),v.sale_id,a.card_id) AS cr WHERE cr.sale_id=x.sale_id AND cr.branch_no=x.branch_no AND cr.by_num>=x.num_freq) AS num_card_g,
                	    (SELECT COUNT( 1) FROM (SELECT 
                     LEFT(a.branch_no,4) AS branch_no,
                	 ISNULL(v.sale_id,'') AS sale_id,
                	 COUNT(DISTINCT a.flow_no) AS by_num
  ,a.card_id
                FROM t_rm_saleflow a WITH(nolock),
                     t_rm_vip_info v WITH(nolock)
                WHERE a.card_id IS NOT NULL
                      AND a.card_id<>''    AND a.card_id=v.card_id
                      {0}                	 
                	  GROUP BY LEFT(a.branch_no,4),v.sale_id,a.card_id) AS cr WHERE cr.sale_id=x.sale_id AND cr.branch_no=x.branch_no AND cr.by_num<x.num_freq) AS num_card_d
                FROM (
                
                SELECT branch_no,sale_id,num_card_id,num_card_gm,
                       (case num_card_id when 0 then 0 else (cast(num_card_gm as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) as num_freq
                FROM (
                SELECT LEFT(a.branch_no,4) AS branch_no,
                               COUNT(DISTINCT a.card_id) AS num_card_id,
                        	   COUNT(DISTINCT a.flow_no) AS num_card_gm,
                			   ISNULL(v.sale_id,'') AS sale_id
                        FROM t_rm_saleflow a WITH(nolock),
                             t_rm_vip_info v with(nolock)
                        WHERE a.card_id = v.card_id
                             and a.card_id IS NOT NULL
                        	 AND a.card_id <>''
                             {0}
                             --AND a.oper_date >= '2018-06-24 00:00:00'  AND a.oper_date <= '2018-07-24 23:59:59' 
                			 --AND v.sale_id LIKE '%%'
                        	 GROUP BY LEFT(a.branch_no,4),ISNULL(v.sale_id,'')
                ) f
                ) x LEFT JOIN t_bd_branch_info i ON i.branch_no = x.branch_no 
                    LEFT JOIN t_rm_saleman s ON s.sale_id = x.sale_id";
            // Each fragment begins with AND because it is appended after the template's fixed
            // card_id conditions. It uses the aliases a and v, which exist in every place {0}
            // appears.
            StringBuilder where = new StringBuilder();

            // The date fragments are added only for non-blank values. GetParams adds @beginDate
            // and @endDate under the exact same test, so a placeholder never lacks its parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.oper_date <= @endDate ");
            }
            // LIKE becomes a prefix match because GetParams appends % to the value. So "00"
            // matches every branch number starting with "00".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.branch_no LIKE @branch_no");
            }
            // The condition key is sale_man, but the SQL parameter is @sale_id. GetParams maps one
            // to the other, again with a trailing % for prefix matching.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                where.Append(" AND v.sale_id LIKE @sale_id");
            }
            //获取有权限的门店
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            #region 全程分公司可看到的会员卡业态设置
            // Operator 1001 skips this whole permission block, so only the date, branch and
            // salesman filters apply to it.
            if (currentOperId != "1001")
            {
                // The returned card-type list is pasted verbatim inside IN(...). An empty result
                // means no card types are configured, and the branch-based rules below take over.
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
                        // If no granted branches exist either, AND 1=2 makes every part of the
                        // query return no rows instead of falling back to all branches.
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
                        // This path is reached only for operators outside branch 0000 when no card
                        // types are configured. Branch 0000 without area login gets no permission
                        // fragment at all.
                        if (currentBranchTradeType == "1")       //商超，只能看到本门店的
                        {
                            // IsVipOnly is read without a ContainsKey check, so callers reaching
                            // this path must send it. "0" also admits general cards
                            // (isviponly='0') from any branch. Any other value limits rows to
                            // branches listed in t_bd_branch_info whose header is the granted
                            // branch, or which are that branch with trade type 1.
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
                            // For other trade types, "0" keeps only general cards with no branch
                            // limit. Any other value keeps only branch-only cards, and only within
                            // the granted branch list.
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

            // With no filters, the empty string leaves just the template's own conditions.
            string whereString = where.Length > 0 ? where.ToString() : "";

            // string.Format fills all three {0} slots with the same text, so the average and both
            // counts are computed over the same filtered rows. The template must not contain any
            // other braces.
            string sqlString = string.Format(tempSqlString, whereString);
            return sqlString;
        }

        /// <summary>
        /// These are the totals expressions: only the two member counts are summed, and num_freq is
        /// not totalled.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(num_card_g) AS num_card_g,sum(num_card_d) as num_card_d";
        }

        /// <summary>
        /// This builds the parameters for the placeholders GetSqlString emitted. The time argument
        /// is a caller-supplied cut-off that is used only for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank begin date that converts to null falls back to the earliest value
                // held in val, so the lower bound stays open.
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
                    // An end date of today or later, with time given, uses time as the upper
                    // bound. Otherwise the bound is the end date at 23:59:59, so the whole of a
                    // past day is included.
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
                // The trailing % pairs with the LIKE in GetSqlString, so this is a prefix match.
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // This fills @sale_id from the sale_man condition, matching the "v.sale_id LIKE
                // @sale_id" fragment.
                paraList.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            return paraList;
        }


        /// <summary>
        /// Groups with the highest average purchases per card come first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "num_freq desc";
        }
    }
    /// <summary>
    /// 门店总部销售员购买频次统计的DTO
    /// </summary>
    public class RptVipPurchaseFrequencyFBranchSaleManSumDTO : BaseReportDTO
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
        /// 终端销售员工
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 终端销售员工
        /// </summary>
        public string sale_name { get; set; }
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
