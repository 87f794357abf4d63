/*
 * Builds the SQL and parameters for a report that lists gift certificates issued under VIP plans,
 * joining each certificate to its plan, the member card it was issued to and that member's branch.
 * GetSqlString appends filter clauses with @-placeholders, and GetParams adds a parameter under
 * the same condition test for each one, so the two methods must change together. For operators
 * other than "1001", it also adds branch and member-type restrictions built from GetGrantBranch
 * and the VIP settings service. GetDefaultSort supplies the default row order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员方案效果查询
    /// </summary>
    public class RptVipLsPanEffectQueryAppService : BaseReportAppService<RptVipLsPanEffectQueryDTO>
    {
        /// <summary>
        /// Source of the granted VIP card types used for the member visibility rules; one instance
        /// is created with each service object.
        /// </summary>
        private IVipSettingService _sysVipSet = new VipSettingService();
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
        string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the plan, date and card filters and {1} receives the member visibility
            // rules. The (1=1) lets every appended clause begin with AND. A plan with vip_type
            // 'ALL' matches members of any card type. gift_type '0' and '1' map to their own
            // labels and any other value falls to the last label, each followed by the cert code
            // in parentheses.
            string sql = @"
				select 
					mst.plan_no,mst.plan_name,v.card_id,v.card_no,dbo.fn_get_card_type_name(v.card_type) as card_type,
					gc.giftcert_no,(case gc.gift_type when '0' then '代金券'  else (case gc.gift_type when '1' then '领用券' else '折扣券' end) end)+'('+gc.cert_code+')' as cert_code,gc.gift_money,
					gc.begin_date,gc.end_date,gc.oper_date  
				from t_vip_ls_plan_master as mst 
				inner join t_rm_gift_certificate as gc on gc.plan_no = mst.plan_no 
				inner join t_rm_vip_info as v on (v.card_type = mst.vip_type or mst.vip_type = 'ALL') and gc.card_id = v.card_id
				inner join t_bd_branch_info as e on e.branch_no = v.branch_no 
				where (1=1) {0} {1}
			";

            // filter restricts plans, dates, cards and certificates, while innerfilter restricts
            // which members are visible; both are plain text substituted into the template.
            StringBuilder filter = new StringBuilder();
            StringBuilder innerfilter = new StringBuilder();

            // A key counts only if it is present and its trimmed text is non-empty; GetParams
            // repeats this exact test, so a placeholder is never emitted without its parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND mst.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND mst.oper_date <= @endDate ");
            }
            // These are prefix matches: GetParams appends '%', so "P01" matches every plan number
            // beginning with P01.
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND mst.plan_no LIKE @plan_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                filter.Append(" AND v.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND v.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                filter.Append(" AND v.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrEmpty(conditions["giftcert_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND gc.giftcert_no LIKE @giftcert_no");
            }
            // Operator "1001" gets no branch or member restriction, only the caller's filters.
            if (currentOperId != "1001")
            {
                #region 基础资料
                //授权的门店
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // grantBranch is inserted into the text as-is, so it must already be in the form
                // an IN list accepts.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    #region 门店为0000,管理员
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Only the first four characters of branch_flag are compared against the
                        // granted branches.
                        filter.Append(" AND left(mst.branch_flag,4) IN(" + grantBranch + ")");

                    }
                    #endregion
                }
                else
                {
                    #region 门店为0000,门店登陆
                    // A "0000" branch without area login falls through both arms and adds no plan
                    // branch restriction.
                    if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // For a branch header, the plan branch may be any branch whose header
                            // is grantBranch, or the trade_type '1' branch equal to it.
                            if (this.IsBranchHeader(currentBranchNo))
                            {
                                filter.Append(" AND left(mst.branch_flag,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");

                            }
                            else
                            {
                                filter.Append(" AND left(mst.branch_flag,4) IN(" + grantBranch + ")");
                            }

                        }
                        else
                        {
                            // With no granted branches, this always-false clause makes the report
                            // return no rows.
                            filter.Append(" AND 1=2");
                        }

                    }
                    #endregion

                }
                #endregion
                #region vip管理权限控制
                // The second call, with the last argument true, replaces grantBranch with the
                // branch list used for member visibility.
                grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                //授权vip类型
                var grantVipType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // 是否由导购查询
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // Guide-based queries see only members whose sale_id equals @sale_id, and
                    // every type and branch rule below is skipped.
                    innerfilter.Append(" and( v.sale_id = @sale_id ) ");
                }
                else
                {
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        #region 门店为0000,管理员
                        // Granted card types take precedence; the branch list is used only when no
                        // types are granted.
                        if (!string.IsNullOrEmpty(grantVipType))
                        {
                            innerfilter.Append(" and v.card_type in (" + grantVipType + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                                innerfilter.Append(" AND left(e.branch_no,4) IN(" + grantBranch + ")");
                            else
                                innerfilter.Append(" AND 1=2");
                        }
                        #endregion
                    }
                    else
                    {
                        #region 门店为0000,门店登陆
                        // As in the plan filter, a "0000" branch without area login adds no member
                        // restriction.
                        if (currentBranchNo != "0000")
                        {
                            if (!string.IsNullOrEmpty(grantVipType))
                            {
                                innerfilter.Append(" and v.card_type in (" + grantVipType + ") ");
                            }
                            else
                            {

                                // b、商户流通
                                //      A  如果选择是【本店】则用当前登陆的门店做门店检验
                                //      B  如果选择是【商户流通】则用会员登记时的门店做权限检验
                                if (currentBranchTradeType == "1")
                                {
                                    // 小店内购时，只查询t_shop_concern.isviponly=0下的会员
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        // This path reads IsVipOnly without a ContainsKey check,
                                        // so the key must be present. For trade type "1" with "0",
                                        // a member is visible if its branch has isviponly '0' or
                                        // its registering branch belongs to the merchant.
                                        innerfilter.Append(" AND ( e.isviponly='0' or left(v.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                    }
                                    else
                                    {
                                        // 百货内购时，查询本商户下所有的会员
                                        innerfilter.Append(" AND left(v.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                    }

                                }
                                else
                                {
                                    // 小店内购时，只查询t_shop_concern.isviponly=0下的会员
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        // Other trade types with IsVipOnly "0" see only members of
                                        // branches flagged isviponly '0'.
                                        innerfilter.Append(" AND e.isviponly='0'");
                                    }
                                    // 百货内购时，查询本商户下除小店内购之外所有的会员
                                    else
                                    {
                                        // Otherwise members must come from isviponly '1' branches
                                        // whose full branch_no, not its first four characters, is
                                        // in grantBranch.
                                        innerfilter.Append(" AND e.isviponly='1'");
                                        innerfilter.Append(" AND v.branch_no IN(" + grantBranch + ")");
                                    }

                                }

                            }
                        }
                        #endregion
                    }
                }
                #endregion
            }

            // string.Format fills the placeholders, so a literal brace added to the SQL template
            // would need to be doubled.
            string queryString = string.Format(sql, filter.ToString(), innerfilter.ToString());
            return queryString;
        }

        /// <summary>
        /// This report supplies no totals query.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// time is the cutoff used when the requested end date reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to no date, the lower bound falls back to the start of
                // 1900.
                DateTime beginDt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    beginDt = beginDate.Value;
                ps.Add(new SqlParameter("@beginDate", beginDt));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // An end date that converts to null leaves the upper bound in year 9999.
                DateTime endDt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // 如果参数结束日期 >= 服务器系统日期
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        //设置时间为服务器时间 
                        endDt = time.Value;
                    }
                    else
                    {
                        // Earlier end dates cover their whole day; for an end date two days back,
                        // the bound is that day at 23:59:59.
                        endDt = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                ps.Add(new SqlParameter("@endDate", endDt));
            }

            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the LIKE into a prefix match.
                ps.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // card_type gets no wildcard, so its LIKE matches exactly unless the caller
                // supplies wildcards.
                ps.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() ?? ""));
            }
            if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrEmpty(conditions["giftcert_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@giftcert_no", conditions["giftcert_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // This is added whenever sale_flag is true, for any operator. Convert.ToString
                // gives the token's text, and an absent sale_id becomes an empty string.
                ps.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }

            return ps;
        }

        /// <summary>
        /// 获取系统默认排序列（用于ExtGrid中开启数据本地排序功能，防止列标题重名）
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows are ordered by plan number and then card id.
            return "plan_no,card_id asc";
        }
    }
}
