/*
 * Builds the SQL text and parameters for a report that totals t_vip_fa_plan_result rows per branch
 * and per referring member card, giving summed sale quantity, sale amount and deduct amount plus a
 * deduct rate. GetSqlString gathers optional filters, branch and member access rules and item data
 * rights into one WHERE fragment and puts it into the {0} slot of a fixed grouped SELECT.
 * GetParams supplies the values for the @names in that fragment, and every key that adds an @name
 * in GetSqlString is tested the same way in GetParams. A filter changed in one method needs the
 * matching change in the other. GetSumSqlString and GetDefaultSort give the base report class its
 * totals expression and its sort column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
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
    /// Overrides the BaseReportAppService hooks for query text, parameters, totals and default
    /// sort, with result rows typed as RptVipFenxiaoTichengQueryTichengDTO.
    /// </summary>
    public class RptVipFenxiaoTichengQueryTichengAppService : BaseReportAppService<RptVipFenxiaoTichengQueryTichengDTO>
    {
        /// <summary>
        /// Used only in GetSqlString, to fetch a card-type list that limits which members the
        /// operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptVipFenxiaoTichengQueryTichengAppService()
        {
            // Created here rather than passed in, so each service instance holds its own
            // VipSettingService.
            _sysVipSet = new VipSettingService();
        }



        /// <summary>
        /// 获取sql字符串
        /// </summary>
        /// <param name="conditions">筛选条件</param>
        /// <param name="currentOperId">当前操作员ID</param>
        /// <param name="currentBranchNo">当前登录店编号</param>
        /// <param name="currentBranchTradeType">当前登录店交易类型</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前登录区域编码</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each output row is one branch plus one referring member, with referer_id joined to
            // card_id. deduct_rate divides summed deduct amount by summed sale amount and falls
            // back to 1 when that sum is 0: deduct 15 on sales 300 gives 0.05. Inner joins drop
            // result rows whose branch, item, member or member type has no match. Only {0} is a
            // format placeholder, so the text must not gain other braces.
            string selectSql = @"
        SELECT t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,
		    t_rm_vip_info.vip_name,t_rm_vip_type.[type_name] as card_type,SUM(sale_qty) as sale_qty,SUM(t_vip_fa_plan_result.sale_amt) as sale_amt,
		    SUM(deduct_amt) as deduct_amt,
		    deduct_rate=(case when SUM(isnull(t_vip_fa_plan_result.sale_amt,0))=0 then 1 else SUM(deduct_amt)/ SUM(isnull(t_vip_fa_plan_result.sale_amt,0)) end)
            from t_vip_fa_plan_result join t_bd_branch_info on t_vip_fa_plan_result.branch_no=t_bd_branch_info.branch_no
            join t_bd_item_info on t_bd_item_info.item_no=t_vip_fa_plan_result.item_no
            join t_rm_vip_info on t_vip_fa_plan_result.referer_id=t_rm_vip_info.card_id
            join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
        WHERE 1=1 {0}
        GROUP BY t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,t_rm_vip_info.vip_name,t_rm_vip_type.[type_name]";      

            // Every fragment starts with AND because the SELECT already has WHERE 1=1. A filter is
            // added only when its key exists and its trimmed value is not empty.
            StringBuilder whereSql = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_vip_fa_plan_result.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_vip_fa_plan_result.oper_date <= @endDate ");
            }
            // These code filters use LIKE. GetParams appends % to the branch, item, class, brand,
            // card id and card number values, so each matches by prefix.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_vip_fa_plan_result.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_vip_fa_plan_result.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // Member type is an exact match, so its parameter gets no wildcard.
                whereSql.Append(" AND t_rm_vip_info.card_type=@vip_type");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND  t_vip_fa_plan_result.referer_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_vip_fa_plan_result.plan_no LIKE @plan_no");
            }

            if (conditions.ContainsKey("status") && !string.IsNullOrEmpty(conditions["status"].ToObject<string>().Trim()))
            {
                // For the Passed status a row needs both that status and enough age: its oper_date
                // must lie at least as many days back as the integer stored under
                // FXConsumeAfterDay in t_sys_system. With a value of 7, a row dated 5 days ago is
                // left out.
                if (conditions["status"].ToObject<string>().Trim() == Domain.Admin.Contract.BillStatus.Passed)
                {
                    whereSql.Append(" AND t_vip_fa_plan_result.Fa_status=@status ");
                    whereSql.Append(" AND DATEDIFF (day,t_vip_fa_plan_result.oper_date,GETDATE())>=CONVERT(int,(select TOP 1  sys_var_value from t_sys_system where sys_var_id='FXConsumeAfterDay')) ");
                }
                else
                {
                    // Any other status matches exactly, except the value ALL, which makes the OR
                    // true for every row and so turns the status filter off.
                    whereSql.Append(" AND (t_vip_fa_plan_result.Fa_status=@status or @status='ALL') ");
                }
            }

            var grantBranchNo = "";
            // Operator 1001 skips this whole block, so no branch, member or salesperson limits
            // apply to it and grantBranchNo stays empty. The item data-right check further down
            // still runs for it.
            if (currentOperId != "1001")
            {
                // grantBranchNo is inserted as text into IN(...) lists and into comparisons with
                // branch_header and branch_no below, so its content must be valid SQL in those
                // places.
                grantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                //是否按区域控制会员
                //权限控制增加是否按销售人控制设置
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag true, only members whose sale_id equals @sale_id are kept,
                    // and the member-type and member-branch rules in the else branch are skipped.
                    whereSql.Append(" and( t_rm_vip_info.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is inserted into card_type IN(...). An empty result makes
                    // the code fall back to branch-based member rules.
                    string curManagerTypIdSql = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch 0000 with area login is limited by the card-type list if there is
                    // one. Otherwise the first four characters of the member's home branch must be
                    // in the grant list. With neither, 1=2 makes the query return no rows.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(curManagerTypIdSql))
                        {
                            whereSql.Append(" and t_rm_vip_info.card_type in (" + curManagerTypIdSql + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranchNo))
                                whereSql.Append(" AND left(t_rm_vip_info.branch_no,4) IN(" + grantBranchNo + ")");
                            else
                                whereSql.Append(" AND 1=2");
                        }
                    }
                    else
                    {
                        // Branch 0000 without area login fails this test, so no member-type or
                        // member-branch limit is added for it.
                        if (currentBranchNo != "0000")
                        {
                            if (!string.IsNullOrEmpty(curManagerTypIdSql))
                            {
                                whereSql.Append(" and t_rm_vip_info.card_type in (" + curManagerTypIdSql + ") ");
                            }
                            else
                            {
                                // Supplier branches may see members whose home branch (first four
                                // characters) is a branch with grantBranchNo as branch_header, or
                                // is the supplier branch itself.
                                if (currentBranchTradeType == Domain.Admin.Contract.BranchTradeType.SupplierBranch)
                                {
                                    // Reads IsVipOnly without a ContainsKey test, so callers that
                                    // reach this branch have to send that key. For VipType_Common,
                                    // rows from result branches with isviponly '0' are kept as
                                    // well as the allowed members.
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == Domain.Vip.Contract.VipConst.VipType_Common)
                                    {
                                        if (!string.IsNullOrEmpty(grantBranchNo))
                                            whereSql.Append(" AND ( t_bd_branch_info.isviponly='0' or left(t_rm_vip_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '" + Domain.Admin.Contract.BranchTradeType.SupplierBranch + "' and branch_no =" + grantBranchNo + ") ) )");
                                        else
                                            whereSql.Append(" AND t_bd_branch_info.isviponly='0'");
                                    }
                                    else
                                    {
                                        // For any other IsVipOnly value only the allowed branches'
                                        // members remain, and an empty grant gives no rows.
                                        if (!string.IsNullOrEmpty(grantBranchNo))
                                            whereSql.Append(" AND left(t_rm_vip_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '" + Domain.Admin.Contract.BranchTradeType.SupplierBranch + "' and branch_no =" + grantBranchNo + ") )");
                                        else
                                            whereSql.Append(" AND 1=2");
                                    }
                                }
                                else
                                {
                                    // For a non-supplier branch, VipType_Common keeps rows from
                                    // branches with isviponly '0'. Any other value keeps isviponly
                                    // '1' rows whose member home branch is in the grant list in
                                    // full, not by its first four characters.
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == Domain.Vip.Contract.VipConst.VipType_Common)
                                    {
                                        whereSql.Append(" AND t_bd_branch_info.isviponly='0'");
                                    }
                                    else
                                    {
                                        whereSql.Append(" AND t_bd_branch_info.isviponly='1'");
                                        if (!string.IsNullOrEmpty(grantBranchNo))
                                            whereSql.Append(" AND t_rm_vip_info.branch_no IN(" + grantBranchNo + ")");
                                        else
                                            whereSql.Append(" AND 1=2");
                                    }
                                }
                            }

                        }
                    }
                }
                //是否允许查看他店會員
                if ((currentBranchNo != "0000") || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // Runs for any branch other than 0000 and for 0000 with area login, on the
                    // sale_flag path too. When vip_otherbranch_qty reads "0", or IsVipOnly is
                    // VipType_UnitHead, the result's own branch (first four characters) must be
                    // granted, and an empty grant gives no rows. This limit adds to any member
                    // limit above.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == Domain.Vip.Contract.VipConst.VipType_UnitHead)
                    {
                        if (!string.IsNullOrEmpty(grantBranchNo))
                        {
                            if (currentBranchTradeType == Domain.Admin.Contract.BranchTradeType.SupplierBranch)
                            {
                                whereSql.Append(" AND left(t_vip_fa_plan_result.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNo + " or (trade_type = '" + Domain.Admin.Contract.BranchTradeType.SupplierBranch + "' and branch_no =" + grantBranchNo + ") )");
                            }
                            else
                            {
                                whereSql.Append(" AND left(t_vip_fa_plan_result.branch_no,4) IN(" + grantBranchNo + ")");
                            }
                        }
                        else
                        {
                            whereSql.Append(" AND 1=2");
                        }
                    }
                }
            }

            //商品授权
            bool usePriceData = UsePriceDataAuthorization();
            string dataRightClasses;
            Domain.Admin.Contract.DataRightType dataRightType;
            // CheckDataGrant reports whether the operator has item data rights and outputs their
            // type and codes. It runs for every operator, 1001 included.
            bool exits = CheckDataGrant(currentOperId, out dataRightType, out dataRightClasses);
            // When price-data authorization is on, an operator with no grant gets no rows.
            // dataRightClasses goes unchanged into IN(...) and is used twice through the same {0}.
            if (usePriceData)
            {
                if (exits)
                {
                    if (dataRightType == Domain.Admin.Contract.DataRightType.Brand)//品牌编码
                    {
                        // With brand_one_level_6bit set to "1", the full brand code must be in the
                        // list. Otherwise a brand matches when its first two or first one
                        // characters are, so a granted 12 admits brand 1234.
                        string brandSetting = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandSetting == "1")//一级品牌6位
                        {
                            whereSql.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataRightClasses);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataRightClasses);
                        }
                    }
                    else if (dataRightType == Domain.Admin.Contract.DataRightType.Class)//类别编码
                    {
                        //左边两位是大类  或者左边一位是类别
                        whereSql.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataRightClasses);
                    }
                }
                else
                {
                    whereSql.Append(" AND 1=2");
                }
            }

            string sql = whereSql.ToString();
            // With no filter at all, {0} becomes empty and the query is WHERE 1=1 followed by the
            // grouping.
            string newSql = string.Format(selectSql, sql);
            return newSql;
        }

        /// <summary>
        /// 获取已经选中的数据的合计sql字符串
        /// </summary>
        /// <returns></returns>


        protected override string GetSumSqlString()
        {
            // Totals over the grouped rows, using the aliases from the main SELECT. deduct_rate is
            // recomputed from the summed amounts rather than by adding row rates, so rows 10/100
            // and 30/100 total 40/200 = 0.2. A zero sale total gives 1, as in the main query.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(deduct_amt) AS deduct_amt,
                     (case  when SUM(sale_amt)=0 then 1 else SUM(deduct_amt)/SUM(sale_amt) end) as  deduct_rate";

        }

        /// <summary>
        /// 获取默认排序表达式
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // card_id is a column of the grouped SELECT, so the result can be sorted by it.
            return "card_id";
        }

        /// <summary>
        /// 获取SqlParameter参数集合
        /// </summary>
        /// <param name="conditions">筛选条件</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter is added under the same key test GetSqlString uses, which keeps this
            // list in step with the @names in the query.
            List<SqlParameter> paramList = new List<SqlParameter>();

            DateTime? dt;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null keeps the 1900-01-01 default, so the lower bound
                // then admits every date.
                dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                    beginDate = dt.Value;
                paramList.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate"].ToObject<DateTime?>();
                // A null conversion leaves 9999-01-01 as the upper bound, which admits every date.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                {
                    // An end date of today or later, with a time passed in, uses that time as the
                    // bound. An earlier date, or any date without a time, becomes 23:59:59 of that
                    // day when given at midnight, so the whole day counts.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)//如果日期大于当前日期，则不对时间进行处理
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                paramList.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Values are trimmed before the wildcard is added, so " A01 " becomes "A01%", a
                // prefix match.
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // vip_type gets no % because the query compares it with =.
                paramList.Add(new SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // Only plan_no is wrapped in % on both sides, so "P1" matches any plan number
                // containing P1.
                paramList.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("status") && !string.IsNullOrEmpty(conditions["status"].ToObject<string>().Trim()))
            {
                // status is passed unchanged; the query itself gives Passed and ALL their special
                // handling.
                paramList.Add(new SqlParameter("@status", conditions["status"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // @sale_id falls back to an empty string when sale_id is missing, so the query
                // then compares against an empty value.
                paramList.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return paramList;
        }

        /// <summary>
        /// 供应商，客户编码是否存在
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Looks up t_bd_supcust_info by code and flag, with a null argument treated as an
            // empty string. It returns true when at least one row comes back.
            EvmetorRepository dbHelper = new EvmetorRepository();
            string selSql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> dts = dbHelper.Database.SqlQuery<t_bd_supcust_info>(selSql,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            if (dts.Count == 0)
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
