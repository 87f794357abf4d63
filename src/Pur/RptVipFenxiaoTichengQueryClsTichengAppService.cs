/*
 * Builds the SQL, the totals expression, the default sort and the parameter list for a report of
 * member distribution rebates, grouped by branch, member and item category; the base report
 * service runs what these methods return. GetSqlString turns the query conditions into WHERE
 * fragments with named placeholders. GetParams must read the same condition keys under the same
 * non-empty tests, so that every placeholder it leaves in the SQL gets a value. Besides the user's
 * filters, the WHERE clause adds branch, member-type and brand or category limits that depend on
 * the operator, the login branch and system settings.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Rows map to RptVipFenxiaoTichengQueryClsTichengDTO, so the SELECT aliases in GetSqlString
    /// and GetSumSqlString must keep matching that DTO's property names.
    /// </summary>
    public class RptVipFenxiaoTichengQueryClsTichengAppService : BaseReportAppService<RptVipFenxiaoTichengQueryClsTichengDTO>
    {
        /// <summary>
        /// Member settings service, read only while building the permission part of the WHERE
        /// clause.
        /// </summary>
        Domain.Vip.Contract.IVipSettingService _sysVipSet;
        public RptVipFenxiaoTichengQueryClsTichengAppService()
        {
            // The service is created directly rather than passed in, so each instance of this
            // report service holds its own copy.
            _sysVipSet = new Domain.Vip.Implement.VipSettingService();
        }
        /// <summary>
        /// 获取SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //查询SQL
            string sSql = $@"
         SELECT t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,
		    t_rm_vip_info.vip_name,t_rm_vip_type.[type_name] as card_type,
		    t_bd_item_info.item_clsno,t_bd_item_cls.item_clsname,
		    SUM(sale_qty) as sale_qty,SUM(t_vip_fa_plan_result.sale_amt) as sale_amt,
		    SUM(deduct_amt) as deduct_amt,
		    deduct_rate=(case when SUM(isnull(t_vip_fa_plan_result.sale_amt,0))=0 then 1 else SUM(deduct_amt)/ SUM(isnull(t_vip_fa_plan_result.sale_amt,0)) end)
            from t_vip_fa_plan_result join t_bd_branch_info on t_vip_fa_plan_result.branch_no=t_bd_branch_info.branch_no
            join t_bd_item_info on t_bd_item_info.item_no=t_vip_fa_plan_result.item_no
            join t_bd_item_cls on t_bd_item_info.item_clsno=t_bd_item_cls.item_clsno
            join t_rm_vip_info on t_vip_fa_plan_result.referer_id=t_rm_vip_info.card_id
            join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
        WHERE 1=1   {{0}}
        GROUP BY t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,t_rm_vip_info.vip_name,t_rm_vip_type.[type_name],t_bd_item_info.item_clsno,t_bd_item_cls.item_clsname";
            //条件处理
            StringBuilder sbWhere = new StringBuilder();
            //开始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Each filter is added only when its key is present and its trimmed value is
                // non-empty. GetParams applies the same test, which keeps placeholders and
                // parameters in step.
                sbWhere.Append(" AND t_vip_fa_plan_result.oper_date >= @beginDate ");
            }
            //结束时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_vip_fa_plan_result.oper_date <= @endDate ");
            }
            //门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE with a parameter that GetParams ends with "%", so branch, item, category,
                // brand, card and card-number filters are prefix matches: "01" matches "0101" but
                // not "1001".
                sbWhere.Append(" AND t_vip_fa_plan_result.branch_no LIKE @branch_no");
            }
            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_vip_fa_plan_result.item_no LIKE @item_no");
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            //会员属性
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // Member type is an exact match, and GetParams adds no wildcard to @vip_type.
                sbWhere.Append(" AND t_rm_vip_info.card_type=@vip_type");
            }

            //会员ID
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND  t_vip_fa_plan_result.referer_id LIKE @card_id");
            }
            //会员号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
            }
            //规则ID
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // GetParams wraps the plan number in "%" on both sides, so this matches any plan
                // number that contains the text.
                sbWhere.Append(" AND t_vip_fa_plan_result.plan_no LIKE @plan_no");
            }

            #region 用户权限判断
            // Operator "1001" skips this whole region, so no branch, member-type or cross-branch
            // limits are added for it.
            if (currentOperId != "1001")//非系统管理员，要添加权限处理
            {

                var userGrantBranchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                //仅我的工号，不需要判断权限
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag true, only members whose sale_id equals @sale_id are kept,
                    // and the branch and member-type rules in the else branch are skipped. The
                    // later cross-branch check still runs.
                    sbWhere.Append(" and( t_rm_vip_info.sale_id = @sale_id ) ");
                }
                else
                {
                    // When this returns a non-empty list of member types, it is placed straight
                    // into IN(...) and takes the place of the branch-based member limits below.
                    var VipType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For the "0000" branch, these limits apply only to an area login. A "0000"
                    // login that is not an area login gets no member limit here.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(VipType))
                        {
                            sbWhere.Append(" and t_rm_vip_info.card_type in (" + VipType + ") ");
                        }
                        else
                        {
                            // With no member-type list, members are limited by the first four
                            // characters of their own branch. An empty grant string yields 1=2, so
                            // the report returns no rows.
                            if (!string.IsNullOrEmpty(userGrantBranchStr))
                                sbWhere.Append(" AND left(t_rm_vip_info.branch_no,4) IN(" + userGrantBranchStr + ")");
                            else
                                sbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(VipType))
                        {
                            sbWhere.Append(" and t_rm_vip_info.card_type in (" + VipType + ") ");
                        }
                        else
                        {
                            //会员的适用门店是连锁
                            if (currentBranchTradeType == "1")
                            {
                                // These branches read "IsVipOnly" without checking for the key, so
                                // the conditions must carry it whenever this path is reached.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // IsVipOnly "0" keeps rows from branches flagged
                                    // isviponly='0', plus members whose branch is under the
                                    // granted header or is itself trade_type '1'.
                                    if (!string.IsNullOrEmpty(userGrantBranchStr))
                                        sbWhere.Append(@" AND ( t_bd_branch_info.isviponly='0' or left(t_rm_vip_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + userGrantBranchStr + " or (trade_type = '1' and branch_no =" + userGrantBranchStr + ") ) )");
                                    else
                                        sbWhere.Append(" AND t_bd_branch_info.isviponly='0'");
                                }
                                else
                                {
                                if (!string.IsNullOrEmpty(userGrantBranchStr))
                                    sbWhere.Append(@" AND left(t_rm_vip_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + userGrantBranchStr + " or (trade_type = '1' and branch_no =" + userGrantBranchStr + ") )");
                                else
                                    sbWhere.Append(" AND 1=2");
                                }
                            }
                            else
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                // In this case, when the branch trade type is not "1" and
                                // IsVipOnly is "0", rows are limited only by the sale branch's
                                // isviponly flag.
                                sbWhere.Append(" AND t_bd_branch_info.isviponly='0'");
                                }
                                else
                                {
                                    // IsVipOnly "1" needs both an isviponly='1' sale branch and a
                                    // member branch in the grant list. An empty grant list
                                    // excludes every row.
                                    sbWhere.Append(" AND t_bd_branch_info.isviponly='1'");
                                    if (!string.IsNullOrEmpty(userGrantBranchStr))
                                        sbWhere.Append(" AND t_rm_vip_info.branch_no IN(" + userGrantBranchStr + ")");
                                    else
                                        sbWhere.Append(" AND 1=2");
                                }
                            }
                        }
                    }
                }
                
                // This limit on the sale's own branch runs for every operator other than "1001",
                // except a "0000" login without area login.
                if ((currentBranchNo != "0000") || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // Passed on to GetSystemValByVarId along with the setting id
                    // "vip_otherbranch_qty" and the default "0".
                    bool activeVipForAreaSql = true;
                    //判断会员是否跨店消费
                    var is_otherbranch = base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0",activeVipForAreaSql);
                    //不允许跨门店消费
                    if (is_otherbranch == "0"|| conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        // The else below belongs to this emptiness test, not to the trade-type
                        // test. So an empty grant list adds 1=2 whichever trade type applies.
                        if (!string.IsNullOrEmpty(userGrantBranchStr))
                            if (currentBranchTradeType == "1")
                            {
                                // For trade type "1", the first four characters of the sale branch
                                // must be one of the branches found by the subquery. Otherwise
                                // they must be in the grant list itself.
                                sbWhere.Append(@" AND left(t_vip_fa_plan_result.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + userGrantBranchStr + " or (trade_type = '1' and branch_no =" + userGrantBranchStr + ") )");
                            }
                            else {
                                sbWhere.Append(" AND left(t_vip_fa_plan_result.branch_no,4) IN(" + userGrantBranchStr + ")");
                            }                          
                        else
                            sbWhere.Append(" AND 1=2");
                    }
                }
            }
            #endregion

           

            #region 数据权限按品牌或类
            // This adds brand or category limits only when the base reports that data
            // authorization is in use. When it is not, checkRes is ignored.
            bool useUniqueCmpSql = UsePriceDataAuthorization();

            DataRightType dataGrantType;
            string dataGrantCont;
            // Fills the grant type and a ready-made IN list. The list is formatted into the SQL as
            // given.
            var checkRes = CheckDataGrant(currentOperId, out dataGrantType, out dataGrantCont);

            if (useUniqueCmpSql)//分中心数据
            {
                if (checkRes)
                {
                    if (dataGrantType == DataRightType.Brand)
                    {
                        // With "brand_one_level_6bit" set to "1", whole brand codes must be in the
                        // list. Otherwise a brand passes if its first two or first one characters
                        // are in it, so brand "0312" passes when the list holds '03' or '0'.
                        var brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true) == "1";
                        if (brandOneLevel)
                        {
                            sbWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataGrantCont);
                        }
                        else
                        {
                          
                            sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataGrantCont);
                        }
                    }
                    else if (dataGrantType == DataRightType.Category)
                    {
                        // Categories always use the two-character or one-character prefix match,
                        // whatever the brand setting says.
                        sbWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataGrantCont);
                    }
                }
                else
                {
                    // When data authorization is in use but the grant check fails, every row is
                    // excluded.
                    sbWhere.Append(" AND 1=2");
                }
            }
            #endregion


            //条件
            var sWhere = sbWhere.ToString();
            // The interpolated string turned "{{0}}" into "{0}", and string.Format puts the
            // collected conditions after "WHERE 1=1". The leading 1=1 lets every fragment start
            // with AND.
            var sSqlWithCnd = string.Format(sSql, sWhere);

            return sSqlWithCnd;
        }

        /// <summary>
        /// Totals row. deduct_rate is worked out again from the summed columns, not from row rates.
        /// Rows of 100/5 and 300/9 give 14/400 = 0.035. A zero sales total gives 1, matching the
        /// per-row rule in GetSqlString.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(deduct_amt) AS deduct_amt,
                     (case  when SUM(sale_amt)=0 then 1 else SUM(deduct_amt)/SUM(sale_amt) end) as  deduct_rate";
        }

        /// <summary>
        /// 设置默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Sorts by member card_id when no other order is asked for.
            return "card_id";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            // Parameters are added under the same key tests as in GetSqlString, so only
            // placeholders that appear in the SQL get a value.
            List<SqlParameter> paraList = new List<SqlParameter>();

            //开始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var pdate = conditions["beginDate"].ToObject<Nullable<DateTime>>();
                // This fallback is used only when the value is present and non-blank but converts
                // to null. A parsed date is used as is.
                DateTime sdate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (pdate.HasValue)
                    sdate = pdate.Value;//开始时间自动加00:00:00
                paraList.Add(new SqlParameter("@beginDate", sdate));
            }
            //结束时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var pdate = conditions["endDate"].ToObject<Nullable<DateTime>>();
                DateTime sdate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (pdate.HasValue)
                {
                    // When the end date is today or later and a time is given, that time is the
                    // upper bound. Earlier end dates are pushed to 23:59:59 of the same day so the
                    // whole day counts.
                    if ((pdate.Value.CompareTo(DateTime.Now.Date) >= 0) && time.HasValue)
                    {
                        sdate = time.Value;
                    }
                    else
                    {
                        sdate = pdate.Value;
                        sdate = sdate.AddHours(23).AddMinutes(59).AddSeconds(59);//结束时间自动加23:59:59
                    }

                }
                paraList.Add(new SqlParameter("@endDate", sdate));
            }
            //商品
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus a trailing "%" gives the prefix match used by the LIKE
                // clauses.
                paraList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            //门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //会员属性
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim()));
            }

            //会员ID
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            //会员号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            //规则ID
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            //仅我的工号
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Sent whenever sale_flag is true. When "sale_id" is absent, an empty string is
                // used, which matches only members whose sale_id is empty.
                paraList.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }
            // Order does not matter, since parameters are bound by name.
            return paraList;
        }
        /// <summary>
        /// 检查代码表
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {


            // Uses a repository of its own, opened just for this lookup.
            EvmetorRepository dbBase = new EvmetorRepository();

            string sql = "SELECT * FROM dbo.t_bd_supcust_info " +
               "WHERE " +
               "supcust_no=@supcust_no " +
               "AND supcust_flag=@supcust_flag " ;
            // Supplier number and flag are both matched exactly. A null argument is sent as an
            // empty string.
            var dataList = dbBase.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            // True when at least one row matches, and false when none does.
            if (dataList.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }

        }
    }
}
