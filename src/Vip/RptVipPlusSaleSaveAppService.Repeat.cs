/*
 * Builds a paged report of member marketing-plan flow rows from t_rm_vip_plusflow, joined to the
 * member, card type, branch and salesman tables. GetSqlString builds the query text from the
 * optional filters in the conditions dictionary and from data-permission rules for the logged-in
 * operator. GetParams supplies the matching SqlParameter values. Both methods test the filter keys
 * the same way, so a filter's placeholder, such as @card_no, appears only when its parameter is
 * also added. GetSumSqlString and GetDefaultSort give the base report class its totals columns and
 * its fallback ordering.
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
    /// 会员营销充值查询
    /// </summary>
    public class RptVipPlusSaleSaveAppService : BaseReportAppService<RptVipPlusSaleSaveDTO>
    {

        /// <summary>
        /// Returns the card types an operator may see when VIP management by area is active. A
        /// non-empty result goes into an IN list on the member card type and replaces the
        /// branch-based permission rules in GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// Creates its own VipSettingService, so no setting service is passed in from outside.
        /// </summary>
        public RptVipPlusSaleSaveAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each key is added only when it is present and non-blank after trimming, the same
            // test GetSqlString uses before it writes the placeholder.
            List<SqlParameter> spList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that converts to null falls back to the fixed early date
                // below, so the lower bound then filters nothing.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginDateTime = beginDate.Value;
                spList.Add(new SqlParameter("@beginDate", beginDateTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // When the chosen end day is today or later and the caller passed time, that time
                // becomes the upper limit. Otherwise the day is stretched to 23:59:59, so every
                // row from that whole day matches. For example, an end day of yesterday becomes
                // yesterday at 23:59:59. An end day of today with time set uses time instead of
                // the end of today. A value that converts to null keeps the far-future fallback.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateTime = time.Value;
                    }
                    else
                        endDateTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                spList.Add(new SqlParameter("@endDate", endDateTime));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Text filters become prefix patterns. A card_id of 88 is sent as 88%, and the
                // LIKE in GetSqlString matches every card_id that starts with 88.
                spList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plus_no") && !string.IsNullOrEmpty(conditions["plus_no"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@plus_no", conditions["plus_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Used by the correlated subquery in GetSqlString that keeps flow branches whose
                // class number starts with this text.
                spList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                spList.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            // The salesman value is passed as given, with no wildcard. It becomes an empty string
            // when sale_id is missing. GetSqlString compares it with = rather than LIKE.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                spList.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return spList;
        }

        /// <summary>
        /// 获取查询sql
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前登录用户</param>
        /// <param name="currentBranchNo">当前登录门店</param>
        /// <param name="currentBranchTradeType">当前门店的交易类型 0-总部，1-门店，2-配货中心</param>
        /// <param name="isAreaLogin">是否是使用区域账号登录</param>
        /// <param name="currentAreaNo">当前区域账号登录的区域编号</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // real_amt keeps its sign only for sell_way 'A' and is negated otherwise, so a row of
            // 50 with any other sell_way shows -50; sale_amt is shown as stored. plus_name takes
            // one row when several share a plus_no. {0} receives the WHERE filters; {1} follows
            // them in the WHERE, so the branch rules filter the returned rows.
            string sql_tmp = @" SELECT t.[type_name] as card_type, f.card_id, f.card_no, v.vip_name, v.mobile, f.flow_no, 
                                f.branch_no, b.branch_name, f.sale_amt, 
                                (case when f.sell_way = 'A' then f.real_amt else -f.real_amt end )as  real_amt, 
                                f.memo,
	                            f.plus_no, plus_name=(select top 1 plus_name from t_rm_vip_plus where plus_no = f.plus_no),
                                f.oper_date, oper_id=(SELECT oper_name FROM t_sys_operator WHERE oper_id = f.oper_id),
                                s.sale_id as sale_man,s.sale_name,f.begin_date,f.end_date,f.return_flowno 
                            FROM t_rm_vip_plusflow f
                            INNER JOIN t_rm_vip_info v ON v.card_id = f.card_id
                            LEFT JOIN t_rm_vip_type t ON t.[type_id] = v.card_type
                            LEFT JOIN t_bd_branch_info b ON b.branch_no = f.branch_no
                            LEFT JOIN t_rm_saleman s ON f.sale_man = s.sale_id
                            WHERE 1=1 {0} {1}";
            // Each block below mirrors a GetParams block, so every @name appended here has a
            // matching parameter.
            StringBuilder sb = new StringBuilder();
            // Collects the branch rules, which are appended to the WHERE after the other
            // filters.
            StringBuilder sbHaving = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds are inclusive and apply to f.oper_date, the operation time of
                // the flow row.
                sb.Append(" AND f.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND v.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND v.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sb.Append(" AND v.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sb.Append(" AND v.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("plus_no") && !string.IsNullOrEmpty(conditions["plus_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.plus_no LIKE @plus_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND f.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // The subquery is correlated to f.branch_no, so it only asks whether that row's
                // own branch has a class number starting with the given text.
                sb.Append(" AND f.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=f.branch_no AND branch_clsno LIKE @branch_clsno)");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND v.branch_no LIKE @vipbranch_no");
            }

            ///当前操作员不是系统管理员,需要根据操作员的数据权限进行筛选
            if (currentOperId != "1001")
            {
                // grantBranch is the operator's permitted branch list from the base class. Its
                // text is placed into the SQL exactly as returned, so it must already be valid SQL
                // list syntax.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag on, rows are limited to members whose salesman equals @sale_id.
                // None of the card-type or branch rules below are added.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sb.Append(@" and( v.sale_id = @sale_id ) ");
                }
                else
                {
                    // Area-managed card types take priority. When this returns a non-empty list,
                    // only those member card types are shown and no branch rule is added.
                    string card_type = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // An area account at branch 0000 sees only rows from its granted branches. An
                    // empty grant list adds 1=2, which returns no rows. Branch 0000 without area
                    // login gets no restriction from this block.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(card_type))
                        {
                            sb.Append(" and v.card_type in (" + card_type + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                                sbHaving.Append(" AND b.branch_no IN(" + grantBranch + ")");
                            else
                                sbHaving.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(card_type))
                        {
                            sb.Append(" and v.card_type in (" + card_type + ") ");
                        }
                        else
                        {
                            // Trade type 1 is a store, per the parameter docs. On this path
                            // conditions must contain IsVipOnly, because it is read without a
                            // ContainsKey check.
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly 0 also admits rows from branches marked isviponly='0'.
                                // The other rows must come from a branch whose header is
                                // grantBranch, or from the store grantBranch itself. Only the
                                // first four characters of b.branch_no are compared.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbHaving.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                        + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    sbHaving.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = "
                                        + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, IsVipOnly 0 shows only branches marked
                                // isviponly='0'. Any other value requires isviponly='1' and a
                                // branch in grantBranch.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbHaving.Append(" AND b.isviponly='0'");
                                }
                                else
                                {
                                    sbHaving.Append(" AND b.isviponly='1'");
                                    sbHaving.Append(" AND b.branch_no IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }
            }

            // {0} receives the filters and {1} the branch rules. Both follow WHERE 1=1, which is
            // why every appended piece can start with AND.
            string sql_string = string.Format(sql_tmp, sb.ToString(), sbHaving.ToString());
            return sql_string;
        }

        /// <summary>
        /// 获取合计行
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals over the report rows. real_amt is already signed by sell_way in the query, so
            // an 'A' row of 50 and a row of 50 with another sell_way sum to 0.
            return "SUM(sale_amt) AS sale_amt, SUM(real_amt) AS real_amt";
        }

        /// <summary>
        /// 获取默认排序规则
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Ordering used when the caller gives no sort.
            return "card_type, card_no, flow_no";
        }
    }
}
