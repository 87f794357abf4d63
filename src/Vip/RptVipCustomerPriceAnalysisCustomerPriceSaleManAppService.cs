/*
 * Builds the SQL for a report that compares each sales guide's members by average spend per
 * transaction. GetSqlString fills one WHERE fragment into every `{0}` slot of a fixed query.
 * GetParams supplies the matching `@beginDate`, `@endDate` and `@sale_id` values under the same
 * conditions. GetSumSqlString and GetDefaultSort give the totals expression and the default order.
 * The filter and the parameters are built separately, so their conditions must stay in step or the
 * query will reference an undeclared parameter.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员重点价位分析
    /// </summary>
    public class RptVipCustomerPriceAnalysisCustomerPriceSaleManAppService : BaseReportAppService<RptVipCustomerPriceAnalysisCustomerPriceSaleManDTO>
    {
        #region 私有变量
        /// <summary>
        /// Vip setting service, used only to get the card-type restriction for the current
        /// operator.
        /// </summary>
        private IVipSettingService _sysVipSet;
        #endregion

        #region 构造函数
        public RptVipCustomerPriceAnalysisCustomerPriceSaleManAppService()
        {
            // The service is created directly here rather than injected, so every instance of this
            // report uses a VipSettingService.
            _sysVipSet = new VipSettingService();
        }
        #endregion

        /// <summary>
        /// 获取执行SQL语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>SQL语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The outer block `x` groups all member sales by the guide recorded on the member.
            // `num_freq` is the net amount divided by the distinct flow count, where sell_way 'A'
            // adds, 'B' subtracts and other ways add 0. For example, a guide's members with 4
            // flows netting 400 give `num_freq` 100.00. A card with 2 flows netting 250 averages
            // 125, which is >= 100, so it counts in `num_card_g`; a lower average counts in
            // `num_card_d`. Block `t` repeats this only for guides present in t_rm_saleman whose
            // branch matches the member's branch or is 'ALL'. It is left-joined as the
            // `num_branch_*` columns, which become 0 when there is no match.
            string sqlStr = @"
                 SELECT x.sale_id,x.num_freq,x.num_card_g,x.num_card_d, ISNULL(x.sale_name,'') AS sale_name,ISNULL(t.num_freq,0) AS num_branch_freq,ISNULL(t.num_card_g,0) AS num_branch_g,ISNULL(t.num_card_d,0) AS num_branch_d
                 FROM  (
                 SELECT x.sale_id,x.num_freq, s.sale_name,
                                        (SELECT COUNT(1) FROM (SELECT ISNULL(v.sale_id,'') AS sale_id, (case COUNT(DISTINCT a.flow_no) when 0 then 0 else (cast(sum(CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -a.sale_money WHEN 'C' THEN 0 ELSE 0 end) as numeric(16,2))/cast(COUNT(DISTINCT a.flow_no) as numeric(16,2))) end ) AS by_num
                                 FROM t_rm_saleflow a WITH(nolock),
                                      t_rm_vip_info v WITH(nolock)
                                 WHERE a.card_id = v.card_id
                                       AND a.card_id IS NOT NULL
                                       AND a.card_id<>''
                                       {0}
                                 	  GROUP BY v.sale_id,a.card_id) AS cr WHERE cr.sale_id=x.sale_id AND cr.by_num>=x.num_freq) AS num_card_g,
                                 	    (SELECT COUNT(1) FROM (SELECT ISNULL(v.sale_id,'') AS sale_id,(case COUNT(DISTINCT a.flow_no) when 0 then 0 else (cast(sum(CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -a.sale_money WHEN 'C' THEN 0 ELSE 0 end) as numeric(16,2))/cast(COUNT(DISTINCT a.flow_no) as numeric(16,2))) end ) AS by_num
                                 FROM t_rm_saleflow a WITH(nolock),
                                      t_rm_vip_info v WITH(nolock)
                                 WHERE a.card_id = v.card_id
                                       AND a.card_id IS NOT NULL
                                       AND a.card_id<>''
                                       {0}
                                 	  GROUP BY v.sale_id,a.card_id) AS cr WHERE cr.sale_id=x.sale_id  AND cr.by_num<x.num_freq) AS num_card_d
                                 FROM (
                                 SELECT sale_id,num_card_id,num_card_gm,
                                        (case num_card_gm when 0 then 0 else (cast(num_card_amount as numeric(16,2))/cast(num_card_gm as numeric(16,2))) end ) as num_freq
                                        --(case num_card_id when 0 then 0 else (cast(num_card_gm as numeric(16,2))/cast(num_card_id as numeric(16,2))) end ) as num_freq
                                 FROM (
                                 SELECT 
                                                COUNT(DISTINCT a.card_id) AS num_card_id,
                                         	   COUNT(DISTINCT a.flow_no) AS num_card_gm,
                                                sum(CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -a.sale_money WHEN 'C' THEN 0 ELSE 0 end) AS num_card_amount,--总购买金额
                                 		   ISNULL(v.sale_id,'') AS sale_id
                                         FROM t_rm_saleflow a WITH(nolock),
                                              t_rm_vip_info v with(nolock)
                                         WHERE a.card_id = v.card_id
                                              and a.card_id IS NOT NULL
                                         	 AND a.card_id <>''''
                                             {0}
                                         	 GROUP BY v.sale_id
                                 ) f
                                 ) x
                                     LEFT JOIN t_rm_saleman s ON s.sale_id = x.sale_id
                 ) x
                 LEFT JOIN (
                 SELECT sale_id,
                        c.num_freq,
                 	    (SELECT COUNT(1) FROM (SELECT b.sale_id,(case vip_buynum when 0 then 0 else (cast(vip_buyamount as numeric(16,2))/cast(vip_buynum as numeric(16,2))) end ) as num_vip
                 		FROM(
                          SELECT 
                                v.sale_id,
                                ISNULL(COUNT(DISTINCT a.flow_no),0) AS vip_buynum,
                                ISNULL(SUM(CASE a.sell_way WHEN 'A' THEN sale_money WHEN 'B' THEN -sale_money WHEN 'C' THEN 0 ELSE 0 end),0) AS vip_buyamount
                         	   FROM t_rm_saleflow a WITH(nolock)
                         	   ,dbo.t_rm_vip_info v WITH(nolock)
                 			   ,dbo.t_rm_saleman s WITH(nolock)
                          WHERE  
                            a.card_id IS NOT NULL
                 		   AND v.sale_id IS NOT NULL
                            AND v.sale_id !=''
                            AND a.card_id = v.card_id
                 		   AND v.sale_id=s.sale_id
                 		   AND (v.branch_no=s.branch_no OR s.branch_no='ALL')
                            {0}
                            GROUP BY v.sale_id,a.card_id
                         ) b) AS cr WHERE cr.sale_id=c.sale_id AND cr.num_vip>=c.num_freq) AS num_card_g,
                 		(SELECT COUNT(1) FROM (SELECT b.sale_id,(case vip_buynum when 0 then 0 else (cast(vip_buyamount as numeric(16,2))/cast(vip_buynum as numeric(16,2))) end ) as num_vip
                 		FROM(
                          SELECT 
                                v.sale_id,
                                ISNULL(COUNT(DISTINCT a.flow_no),0) AS vip_buynum,
                                ISNULL(SUM(CASE a.sell_way WHEN 'A' THEN sale_money WHEN 'B' THEN -sale_money WHEN 'C' THEN 0 ELSE 0 end),0) AS vip_buyamount
                         	   FROM t_rm_saleflow a WITH(nolock)
                         	   ,dbo.t_rm_vip_info v WITH(nolock)
                 			   ,dbo.t_rm_saleman s WITH(nolock)
                          WHERE  
                            a.card_id IS NOT NULL
                 		   AND v.sale_id IS NOT NULL
                            AND v.sale_id !=''
                            AND a.card_id = v.card_id
                 		   AND v.sale_id=s.sale_id
                 		   AND (v.branch_no=s.branch_no OR s.branch_no='ALL')
                           {0}
                            GROUP BY v.sale_id,a.card_id
                         ) b) AS cr WHERE cr.sale_id=c.sale_id AND cr.num_vip<c.num_freq) AS num_card_d
                  FROM (
                 
                   SELECT  f.sale_id,
                           		ISNULL(f.num_card_id,0) AS num_card_id,
                           		ISNULL(f.num_card_gm,0) AS num_card_gm,
                           		(case num_card_gm when 0 then 0 else (cast(num_card_amount as numeric(16,2))/cast(num_card_gm as numeric(16,2))) end ) as num_freq
                           		FROM (
                           SELECT v.sale_id,
                                  COUNT(DISTINCT a.card_id) AS num_card_id,--会员数
                                  COUNT(DISTINCT a.flow_no) AS num_card_gm,--总购买次数
                           	   sum(CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -a.sale_money WHEN 'C' THEN 0 ELSE 0 end) AS num_card_amount--总购买金额
                           	   FROM t_rm_saleflow  a WITH(nolock),
                 			        t_rm_vip_info v WITH(nolock),
                 					t_rm_saleman s WITH(nolock)
                            WHERE  
                              a.card_id IS NOT NULL
                 			 AND v.sale_id IS NOT NULL 
                 			 AND v.sale_id !=''
                              AND a.card_id=v.card_id
                 			 AND v.sale_id=s.sale_id
                 			 AND (v.branch_no=s.branch_no OR s.branch_no ='ALL')
                             {0} 
                              GROUP BY v.sale_id
                            ) f
                 ) c
                 ) t ON x.sale_id=t.sale_id";

            // One fragment is built and placed in every `{0}`, so it may only use the aliases `a`
            // (sale flow) and `v` (member info), which each subquery defines.
            StringBuilder sbSqlWhere = new StringBuilder();
            // 卡交易时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // This condition mirrors the `@beginDate` check in GetParams, so the parameter
                // exists whenever the placeholder does.
                sbSqlWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // This is paired with `@endDate` in GetParams, which widens the bound to the end
                // of the day or to the supplied time.
                sbSqlWhere.Append(" AND a.oper_date <= @endDate ");
            }
            //导购编号
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // GetParams appends `%` to the value, so this matches guide ids that start with
                // the entered text.
                sbSqlWhere.Append(" AND v.sale_id LIKE @sale_id");
            }

            // This is the operator's granted branch list, concatenated directly into the SQL
            // below.
            string grantBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            // Operator "1001" gets none of the card-type or branch restrictions below; only the
            // date and guide filters apply.
            if (currentOperId != "1001")
            {
                 //加入会员类型的控制
                string cardTypeWhere = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // For an area login at branch "0000", a card-type restriction takes precedence,
                // then the branch-prefix list. If both are empty, `1=2` makes every subquery
                // return no rows.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(cardTypeWhere))
                    {
                        sbSqlWhere.Append(" and v.card_type in (" + cardTypeWhere + ") ");
                    }
                    else if (!string.IsNullOrEmpty(grantBranchs))
                        sbSqlWhere.Append(" AND LEFT(a.branch_no,4) IN(" + grantBranchs+ ")");
                    else
                        sbSqlWhere.Append(" AND 1=2");
                }

                else if (currentBranchNo != "0000" )
                {
                    // A card-type restriction here also replaces all of the branch and isviponly
                    // logic below.
                    if (!string.IsNullOrEmpty(cardTypeWhere))
                    {
                        sbSqlWhere.Append(" and v.card_type in (" + cardTypeWhere + ") ");
                    }
                    else
                    {
                        // Trade type "1" limits sales to branches whose header or own number
                        // equals grantBranchs, compared with `=`.
                        if (currentBranchTradeType == "1")
                        {
                            // On this path the conditions must contain "IsVipOnly", because
                            // indexing without a ContainsKey check throws KeyNotFoundException
                            // when the key is absent. A value of "0" also admits members with
                            // isviponly='0' from any branch.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbSqlWhere.Append(" AND ( v.isviponly='0' or LEFT(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                    + grantBranchs + " or (trade_type = '1' and branch_no =" + grantBranchs + ") ) )");
                            }
                            else
                            {
                                sbSqlWhere.Append(" AND LEFT(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                    + grantBranchs + " or (trade_type = '1' and branch_no =" + grantBranchs + ") )");
                            }
                        }
                        else
                        {
                            // Other trade types filter on the member's isviponly flag rather than
                            // on a branch header lookup.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbSqlWhere.Append(" AND v.isviponly='0'");
                            }
                            else
                            {
                                // Flag '1' members are further limited to sales whose 4-character
                                // branch prefix is in the granted list.
                                sbSqlWhere.Append(" AND v.isviponly='1'");
                                sbSqlWhere.Append(" AND LEFT(a.branch_no,4) IN(" + grantBranchs + ")");
                            }
                        }
                        

                    }
                }
                
            }

            // An empty builder gives an empty string, so every `{0}` disappears and the query runs
            // unfiltered beyond its own joins.
            string sqlWhere = sbSqlWhere.Length > 0 ? sbSqlWhere.ToString() : "";
            // string.Format is safe to use here only because the SQL text contains no other
            // braces; adding a literal `{` or `}` to the query would break the formatting.
            string sqlString = string.Format(sqlStr, sqlWhere);
            return sqlString;
        }

        /// <summary>
        /// 获取执行SQL语句（获取合计数据）
        /// </summary>
        /// <returns>SQL语句</returns>
        protected override string GetSumSqlString()
        {
            // Only the above- and below-average member counts are totalled; averages and the
            // branch columns are not summed.
            return "SUM(num_card_g) AS num_card_g,sum(num_card_d) as num_card_d";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Parameters are added under the same key and empty-value tests as the fragments in
            // GetSqlString.
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? paraBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback is used when the non-empty text converts to a null DateTime?.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (paraBeginDate.HasValue) beginDate = paraBeginDate.Value;
                sqlParams.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {

                DateTime? paraEndDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (paraEndDate.HasValue)
                {
                    // If the end date is today or later and a time was passed, that exact time is
                    // the upper bound. Otherwise the bound is the end of the chosen day.
                    if (paraEndDate.Value.CompareTo(DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // For example, a past end date at midnight becomes that day at 23:59:59,
                        // so sales made during that day are included.
                        endDate = paraEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                // If the value converted to null, the default of year 9999 leaves the upper bound
                // effectively open.
                sqlParams.Add(new SqlParameter("@endDate", endDate));
            }
            //导购编号

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {

                // The value is trimmed, and `%` is appended for the prefix LIKE, so "S01" becomes
                // "S01%".
                sqlParams.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim()+"%"));
            }

            return sqlParams;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns>返回默认排序字段</returns>
        protected override string GetDefaultSort()
        {
            // Rows are listed from the lowest average amount per transaction upward.
            return "num_freq asc";
        }
    }
}
