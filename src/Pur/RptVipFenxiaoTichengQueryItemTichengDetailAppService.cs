/*
 * Lists one row per t_vip_fa_plan_result entry, joined with branch, plan, item, referring member
 * card and card type, showing sale quantity, sale amount, deduction rate and deduction amount.
 * GetSqlString builds a WHERE fragment from optional filters, the operator's branch and member
 * scope, and data-authorization rules, then places it into a fixed SELECT. GetParams supplies a
 * SqlParameter for each @placeholder that fragment can contain, using the same condition-key tests
 * so each placeholder and its value appear together. GetSumSqlString and GetDefaultSort give the
 * base report class its totals columns and its default order. When a scope or grant is empty, the
 * code appends AND 1=2 so the query returns no rows instead of dropping the restriction.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Report service over the DTO row type; the overrides below supply the base report class with
    /// query text, totals, sort and parameters.
    /// </summary>
    public class RptVipFenxiaoTichengQueryItemTichengDetailAppService : BaseReportAppService<RptVipFenxiaoTichengQueryItemTichengDetailDTO>
    {
        /// <summary>
        /// Member settings service, created with each instance and used here only to read the card
        /// types the current operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipFenxiaoTichengQueryItemTichengDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }



        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The SELECT has one {0} slot that string.Format fills at the end, and no other braces
            // that Format would read as format items. WHERE 1=1 lets every filter start with AND.
            // push_way codes 0 and 1 are turned into display labels, and any other value is shown
            // as stored. The inner joins drop result rows whose branch, plan, item, referring card
            // or card type has no match.
            string sql = @"
        SELECT t_vip_fa_plan_result.branch_no,t_bd_branch_info.branch_name,t_rm_vip_info.card_id,t_rm_vip_info.card_no,
		    t_rm_vip_info.vip_name,t_rm_vip_type.[type_name] as card_type,
            t_bd_item_info.item_no,t_bd_item_info.item_name,t_bd_item_info.unit_no,t_bd_item_info.item_size,t_vip_fa_plan_result.plan_no,
            t_vip_fa_plan_result.sale_qty,t_vip_fa_plan_result.sale_amt,(case t_vip_fa_plan_master.push_way when '0' then '按比率' when '1' then '按金额' else t_vip_fa_plan_master.push_way end ) as push_way,
		    t_vip_fa_plan_result.deduct_rate, t_vip_fa_plan_result.deduct_amt
            from t_vip_fa_plan_result join t_bd_branch_info on t_vip_fa_plan_result.branch_no=t_bd_branch_info.branch_no
            join t_vip_fa_plan_master on t_vip_fa_plan_result.plan_no=t_vip_fa_plan_master.plan_no
            join t_bd_item_info on t_bd_item_info.item_no=t_vip_fa_plan_result.item_no
            join t_rm_vip_info on t_vip_fa_plan_result.referer_id=t_rm_vip_info.card_id
            join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
        WHERE 1=1 {0} ";

            StringBuilder whereSql = new StringBuilder();
            // Each filter is added only when its key exists and its trimmed value is non-empty;
            // GetParams repeats this test so that no placeholder is left without a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_vip_fa_plan_result.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_vip_fa_plan_result.oper_date <= @endDate ");
            }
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
                // Card type is an exact match, the only text filter here that does not use LIKE.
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
            
            // Operator 1001 skips all branch and member scoping; the data-authorization check
            // after this block still applies to it.
            if (currentOperId != "1001")
            {
                // grantBranch is concatenated into the SQL text, both into IN lists and into
                // equality tests, and an empty value leads to AND 1=2 on the paths that need a
                // scope.
                var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, member scoping is replaced by a match on the member's
                // sale_id, which GetParams fills from sale_id or from an empty string.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereSql.Append(" and( t_rm_vip_info.sale_id = @sale_id ) ");
                }
                else
                {

                    // A non-empty vipType is inserted as an IN list of card types and takes
                    // precedence over the branch-based member scope, for both area logins and
                    // other branches.
                    var vipType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch 0000 without an area login gets no member scope here; only area
                    // logins and branches other than 0000 are restricted.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {

                        if (!string.IsNullOrEmpty(vipType))
                        {
                            whereSql.Append(" and t_rm_vip_info.card_type in (" + vipType + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                                whereSql.Append(" AND left(t_rm_vip_info.branch_no,4) IN(" + grantBranch + ")");
                            else
                                whereSql.Append(" AND 1=2");
                        }

                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipType))
                        {
                            whereSql.Append(" and t_rm_vip_info.card_type in (" + vipType + ") ");
                        }
                        else
                        {
                            // Trade type 1 widens the scope to branches whose branch_header is
                            // grantBranch or that are trade type 1 with that branch number,
                            // compared against the first four characters of the member's branch.
                            if (currentBranchTradeType == "1")
                            {
                                // Expects IsVipOnly in conditions here and in the later checks;
                                // the dictionary indexer throws KeyNotFoundException when the key
                                // is missing. A value of 0 also admits rows from branches with
                                // isviponly 0.
                                if(conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    if (!string.IsNullOrEmpty(grantBranch))
                                        whereSql.Append(" AND ( t_bd_branch_info.isviponly='0' or left(t_rm_vip_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                    else
                                        whereSql.Append(" AND t_bd_branch_info.isviponly='0'");
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(grantBranch))
                                        whereSql.Append(" AND left(t_rm_vip_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                    else
                                        whereSql.Append(" AND 1=2");
                                }
                                
                            }
                            else
                            {
                                // For other trade types, IsVipOnly 0 keeps only results from
                                // branches with isviponly 0 and adds no member-branch limit. Any
                                // other value requires isviponly 1 and a member branch in
                                // grantBranch, compared in full rather than by its first four
                                // characters.
                                if(conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    whereSql.Append(" AND t_bd_branch_info.isviponly='0'");
                                }
                                else
                                {
                                    whereSql.Append(" AND t_bd_branch_info.isviponly='1'");
                                    if (!string.IsNullOrEmpty(grantBranch))
                                        whereSql.Append(" AND t_rm_vip_info.branch_no IN(" + grantBranch + ")");
                                    else
                                        whereSql.Append(" AND 1=2");
                                }
                            }
                        }
                    }
                }

                // Same two cases as the member scope above, tested again so the result's own
                // branch is also limited, whether or not sale_flag is set.
                if ((currentBranchNo != "0000") || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // The result-branch limit applies when system value vip_otherbranch_qty is 0
                    // or when IsVipOnly is 1; otherwise results from other branches stay visible.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                whereSql.Append(" AND left(t_vip_fa_plan_result.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                whereSql.Append(" AND left(t_vip_fa_plan_result.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            whereSql.Append(" AND 1=2");
                        }
                    }
                }
                
            }

            /* 增加9.3+权限组判断逻辑 */
            bool usePriceAuthorization = UsePriceDataAuthorization();
            // CheckDataGrant reports whether the operator has a data grant and, through its out
            // values, whether the grant is by brand or by item class and the IN list of granted
            // codes.
            DataRightType type;
            string inNoString;
            var GrantDataAuthorization = CheckDataGrant(currentOperId, out type, out inNoString);
            // Data authorization applies only when UsePriceDataAuthorization is on. In that case,
            // no grant means no rows, and a grant of any type other than brand or item adds no
            // filter.
            if (usePriceAuthorization)
            {
                if (GrantDataAuthorization)
                {
                    // Brand grants filter item_brand; item grants filter item_clsno by its first
                    // two or first one characters, using the same prefix rule as the brand
                    // fallback.
                    if (type == DataRightType.Brand)
                    {
                        var brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // With brand_one_level_6bit at 1, a brand must match a granted code
                        // exactly. Otherwise it passes when its first two or first one characters
                        // are granted; for example, granted code 12 matches brand 1234 through
                        // left(item_brand,2).
                        if (brandOneLevel6Bit == "1")
                            whereSql.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", inNoString);
                        else
                            whereSql.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ",
                            inNoString);
                    }
                    else if (type == DataRightType.Item)
                        whereSql.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ",
                            inNoString);
                }
                else
                {
                    whereSql.Append(" AND 1=2");
                }
            }

            string whereClause = whereSql.ToString();

            // When no filter applied, whereClause is empty and the query ends at WHERE 1=1.
            var result = string.Format(sql, whereClause);

            return result;
        }

        protected override string GetSumSqlString()
        {
            // Totals over the aliased columns sale_qty, sale_amt and deduct_amt; deduct_rate and
            // the text columns get no total.
            var sumFields = @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(deduct_amt) AS deduct_amt";

            return sumFields;

        }

        protected override string GetDefaultSort()
        {
            // Rows are ordered by the referring member's card_id unless another order is
            // requested.
            return "card_id";
        }


        /// <summary>
        /// Builds one parameter for each placeholder GetSqlString may emit, using the same key and
        /// non-empty tests; time is the cut-off used for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlparams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to null, the lower bound set on the next line is used
                // instead.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dtBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    dtBeginDate = beginDate.Value;
                sqlparams.Add(new SqlParameter("@beginDate", dtBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var dbEndDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dtEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dbEndDate.HasValue)
                {
                    // An end date of today or later is replaced by time when time is given.
                    // Otherwise the end date is moved to 23:59:59 of its own day so the <= test
                    // covers that whole day; for example, an end date at midnight becomes 23:59:59
                    // of the same day. A null conversion keeps the far-future default.
                    if (DateTime.Compare(dbEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        dtEndDate = time.Value;
                    else
                        dtEndDate = dbEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sqlparams.Add(new SqlParameter("@endDate", dtEndDate));
            }

            

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Prefix match: item_no 12 becomes 12%, which matches 12, 120 and 1234.
                sqlparams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // No wildcard is added here, matching the = test in GetSqlString.
                sqlparams.Add(new SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // Only plan_no is wrapped on both sides, so it matches anywhere in the plan
                // number: AB becomes %AB%.
                sqlparams.Add(new SqlParameter("@plan_no", "%"+conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // sale_id is read with JToken.ToString, and a missing key or a null dictionary
                // entry gives an empty string.
                var saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                sqlparams.Add(new SqlParameter("@sale_id", saleId));
            }
            return sqlparams;
        }

        /// <summary>
        /// Returns whether t_bd_supcust_info has at least one row with both the given supcust_no
        /// and supcust_flag; null arguments are sent as empty strings.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Creates its own repository on each call, and loads all matching rows into a list
            // just to test their count.
            EvmetorRepository context = new EvmetorRepository();
            string strSql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";

            var list = context.Database.SqlQuery<Entity.t_bd_supcust_info>(strSql,
                new SqlParameter("@supcust_no", supcust_no ?? ""),
                new SqlParameter("@supcust_flag", supcust_flag ?? "")).ToList();
            if (list.Count == 0)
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
