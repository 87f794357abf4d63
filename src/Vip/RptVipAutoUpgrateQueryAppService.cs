/*
 * Builds the report of vip card type upgrades. GetSqlString selects upgrade records joined to the
 * member, the issuing branch and the old and new type names, and fills the {0} slot with a WHERE
 * clause. GetParams supplies values for that clause's @ placeholders, testing the same condition
 * keys in the same way, so a change to one method needs the matching change in the other. Optional
 * filters on date range, upgrade type, branch and card id are parameterized. The operator's access
 * scope, built from GetGrantBranch and the vip setting service, is spliced in as literal SQL text.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员技术报表-会员自动升级表
    /// </summary>
    public class RptVipAutoUpgrateQueryAppService : BaseReportAppService<RptVipAutoUpgrateQueryDTO>
    {
        // 当前登陆操作员对会员信息查询的方式
        private IVipSettingService _sysVipSet = null;

        public RptVipAutoUpgrateQueryAppService()
        {
            // The setting service is consulted only when the operator id is not 1001 and sale_flag
            // is not set.
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 设置查询sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region 拼接查询sql字符串
            // {0} receives the whole WHERE clause, or nothing when no clause was built. The CASE
            // gives upgrade_type codes 1, 2 and 4 their own labels and every other value the last
            // label. Style 121 cut to 10 characters returns oper_date as yyyy-mm-dd text. The left
            // joins keep a record whose old or new type id has no type row, giving a null name.
            string sql = @"
SELECT  a.card_id ,
        b.vip_name ,
        b.branch_no ,
        c.branch_name ,
        d.[type_name] AS OldTypeName ,
        CASE a.upgrade_type WHEN '1' THEN '按累计积分升级' WHEN '2' THEN '按消费额升级' WHEN '4' THEN '按单次充值金额升级' ELSE '按剩余积分升级' END AS upgradeName ,
        e.[type_name] AS NewTypeName ,
        CONVERT(VARCHAR(10), a.oper_date, 121) AS oper_date
FROM    t_rm_vipupgrade_record a
        INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id                                      
        INNER JOIN t_bd_branch_info c ON b.branch_no = c.branch_no                                         
        LEFT OUTER JOIN t_rm_vip_type d ON a.old_cardtype = d.[type_id]
        LEFT OUTER JOIN t_rm_vip_type e ON a.new_cardtype = e.[type_id]
{0}";

            #endregion

            #region 构建查询sql的where条件

            // Every clause starts with AND, so clauses can be appended in any order behind the
            // "WHERE 1=1" added at the end.
            var sb = new StringBuilder();
            // 变更日期起
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate ");
            }
            // 变更日期止
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive; GetParams pushes a date-only end value to the
                // end of that day or to the supplied time.
                sb.Append(" AND a.oper_date <= @endDate ");
            }
            // 升级方式
            if (conditions.ContainsKey("upgrade_type") && !string.IsNullOrEmpty(conditions["upgrade_type"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the value, so this is a prefix match; for example, input
                // 2 matches every code starting with 2.
                sb.Append(" AND a.upgrade_type LIKE @upgrade_type");
            }
            // 发卡门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND c.branch_no LIKE @branch_no");
            }
            // 会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.card_id LIKE @card_id");
            }

            // Access scoping applies to every operator id except 1001; for 1001 only the user's
            // own filters apply.
            if (currentOperId != "1001")
            {
                // 当前登陆操作员 根据权限分配设置可以查询数据的发卡门店
                var grantBranchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // 促销员
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag set, rows are limited to one sale_id and no branch or area
                    // scope is added. Single quotes are doubled so the literal stays closed, and a
                    // missing sale_id key becomes an empty string.
                    sb.AppendFormat(" and( b.sale_id = '{0}' ) ", Convert.ToString(conditions.ContainsKey("sale_id") ? conditions["sale_id"] : null).Replace("'", "''"));
                }
                else
                {
                    // 会员管理是否按地区
                    var areaMng = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    // 总部地区操作员 且 登陆的门店为总部
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        // 会员管理是否按地区
                        if (!string.IsNullOrEmpty(areaMng))
                        {
                            // A non-empty area setting replaces branch scoping with a card type
                            // list. When the branch is 0000 but isAreaLogin is false, neither this
                            // block nor the lower-branch block runs, so no scope clause is added.
                            sb.Append(" and b.card_type in (" + areaMng + ") ");
                        }
                        else
                        {
                            // Only the first four characters of branch_no are compared. An empty
                            // grant list adds 1=2, so the report returns no rows.
                            if (!string.IsNullOrEmpty(grantBranchNos)) sb.Append(" AND left(b.branch_no,4) IN(" + grantBranchNos + ")"); else sb.Append(" AND 1=2");
                            
                        }
                    }
                    // 低层门店操作员
                    else if (currentBranchNo != "0000")
                    {
                        // 是否会员管理按地区管理
                        if (!string.IsNullOrEmpty(areaMng))
                        {
                            sb.Append(" and b.card_type in (" + areaMng + ") "); 
                        }
                        else
                        {
                            // 如果当前登陆门店是加盟模式
                            if (currentBranchTradeType == "1")
                            {
                                // 精准查询 + 专卖店
                                // 会员共享共享到总部 可以查出总部的会员
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // IsVipOnly must be present in conditions on this path,
                                    // because the indexer throws KeyNotFoundException without it.
                                    // grantBranchNos is used with =, so here it must be a single
                                    // value.
                                    sb.Append(" AND ( c.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNos + " or (trade_type = '1' and branch_no =" + grantBranchNos + ") ) )");
                                }
                                else
                                {
                                    // 精准查询 + 联盟店
                                    sb.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNos + " or (trade_type = '1' and branch_no =" + grantBranchNos + ") )");
                                }
                            }
                            else
                            {
                                // 会员共享共享到总部
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // Only membership in a shared branch is required here; the
                                    // operator's own grant list is not applied.
                                    sb.Append(" AND c.isviponly='0'");
                                }
                                // 会员共享不共享到总部
                                else
                                {
                                    sb.Append(" AND c.isviponly='1'");
                                    // Unlike the clauses above, this compares the full branch_no
                                    // with the grant list, not its first four characters.
                                    sb.Append(" AND b.branch_no IN(" + grantBranchNos + ")");
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // The builder can be empty, for example for operator 1001 with no filters, and then
            // the query has no WHERE at all.
            var sql2 = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            var retSql = string.Format(sql, sql2);

            return retSql;
        }

        protected override string GetSumSqlString()
        {
            // This report defines no total columns.
            return null;
        }

        /// <summary>
        /// 设置查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A condition key that is present but blank adds neither a clause nor a parameter,
            // matching GetSqlString.
            var retList = new List<SqlParameter>();
            // 开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var validBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                // If the conversion yields null, the bound falls back to 1900-01-01, so the
                // @beginDate placeholder still gets a value.
                if (beginDate.HasValue) validBegin = beginDate.Value;
                retList.Add(new SqlParameter("@beginDate", validBegin));
            }
            // 结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // The fallback when the end date converts to null.
                var validEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // 结束日期是否不早于当前日期
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        validEnd = time.Value;
                    }
                    else
                    {
                        // A date-only value D 00:00:00 becomes D 23:59:59, so records from
                        // anywhere on day D are included.
                        validEnd = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                retList.Add(new SqlParameter("@endDate", validEnd));
            }
            // 发卡门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match: "01" becomes "01%" and matches branches 0101 and 0102.
                retList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // 会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                retList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            // 升级方式
            if (conditions.ContainsKey("upgrade_type") && !string.IsNullOrEmpty(conditions["upgrade_type"].ToObject<string>().Trim()))
            {
                // Same prefix rule as in GetSqlString's upgrade_type clause.
                retList.Add(new SqlParameter("@upgrade_type", conditions["upgrade_type"].ToObject<string>().Trim() + "%"));
            }

            return retList;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Names the output column card_id; newest card numbers come first only if they sort
            // higher as text.
            return "card_id desc";
        }
    }
}
