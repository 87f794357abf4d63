/*
 * Builds the SQL for a report of gifts that VIP cards received under cumulative full-purchase
 * promotions, grouped by card, sheet, branch, item, day and operator name, with the gift count
 * summed. The base report class gets four overrides from this class: GetSqlString returns the
 * grouped query text, GetParams the matching SqlParameter list, GetSumSqlString a total expression
 * and GetDefaultSort an ordering. GetSqlString and GetParams test each user filter key in the same
 * way, so every @name that a user filter writes into the WHERE clause has a parameter. Beyond the
 * user's filters, the query is narrowed by the operator's granted branches, by VIP card types and
 * by system settings.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Vip;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Base;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Domain.Base.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{

    /// <summary>
    /// VIP 查询报表
    /// </summary>
    public class RptVipCumalativeFullGiftQueryAppService : BaseReportAppService<RptVipCumalativeFullGiftQueryDTO>
    {
        /// <summary>
        /// Settings service created in the constructor and read only by GetSqlString, to get a
        /// card-type list that can take the place of branch-based scoping.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipCumalativeFullGiftQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} slot receives the WHERE clause and sits before GROUP BY. Converting
            // oper_date with style 121 to VARCHAR(10) keeps only the yyyy-mm-dd part, so rows for
            // one card, sheet, branch and item on the same day collapse into one row with get_nums
            // summed.
            string initSql = @"
SELECT  a.card_id ,
        b.vip_name ,
        d.[type_name] ,
        a.sheet_no ,
        c.branch_no ,
        c.branch_name ,
        a.item_no ,
        e.item_name ,
        CONVERT(VARCHAR(10), a.oper_date, 121) AS oper_date ,
        f.oper_name ,
        SUM(a.get_nums) AS get_nums
FROM    t_rm_vipcumalativefullgift_info a
        INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
        INNER JOIN t_bd_branch_info c ON a.get_branchno = c.branch_no
        INNER JOIN t_rm_vip_type d ON b.card_type = d.[type_id] 
        INNER JOIN t_bd_item_info e ON a.item_no = e.item_no
        LEFT OUTER JOIN t_sys_operator f ON a.oper_id = f.oper_id
{0}
GROUP BY a.card_id ,
        b.vip_name ,
        d.[type_name] ,
        a.sheet_no ,
        c.branch_no ,
        c.branch_name ,
        a.item_no ,
        e.item_name ,
        CONVERT(VARCHAR(10), a.oper_date, 121) ,
        f.oper_name";


            // Collects fragments that each begin with AND; they are attached after WHERE 1=1 at
            // the end.
            StringBuilder whereStr = new StringBuilder();

            // A key that is present but blank or whitespace adds no filter; GetParams uses the
            // same test, so a placeholder and its parameter always appear together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.oper_date <= @endDate ");
            }

            // These LIKE filters match by prefix because GetParams appends % to the trimmed value,
            // e.g. branch_no 01 matches 01 and 0101.
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND d.type_id LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.get_branchno LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                whereStr.Append(" AND a.sheet_no LIKE @sheet_no");
            }

            string operatorGrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);   //取当前操作员拥有的权限机构列表
            // For operator 1001 none of the scope restrictions below apply, so only the user's own
            // filters narrow the result.
            if (currentOperId != "1001")
            {
                // With sale_flag true the VIP's sale_id must equal @sale_id and the card-type and
                // IsVipOnly scoping is skipped, though the grant-branch check further down still
                // runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereStr.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is pasted into an IN list of card types and then replaces
                    // any branch-based VIP scoping.
                    string vip_manage_bycusttype_active = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch 0000 gets scoping here only with area login; without area login
                    // neither this block nor the grant-branch block below adds anything.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(vip_manage_bycusttype_active))
                        {
                            whereStr.Append(" and b.card_type in (" + vip_manage_bycusttype_active + ") ");
                        }
                        else
                        {
                            // No granted branches gives 1=2, so the query returns no rows rather
                            // than every VIP.
                            if (!string.IsNullOrEmpty(operatorGrantBranch))
                                //加上授权机构控制
                                whereStr.Append(" AND left(b.branch_no,4) IN(" + operatorGrantBranch + ")");
                            else
                                whereStr.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vip_manage_bycusttype_active))
                        {
                            whereStr.Append(" and b.card_type in (" + vip_manage_bycusttype_active + ") ");
                        }
                        else
                        {
                            // Trade type 1 treats the grant value as a header branch: VIPs from
                            // branches under it, or from the branch itself when its trade_type is
                            // 1, are included. conditions["IsVipOnly"] is read here without a
                            // ContainsKey check, so the key must be present on this path.
                            if (currentBranchTradeType == "1")
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    whereStr.Append(" AND ( c.isviponly='0' or b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + operatorGrantBranch + " or (trade_type = '1' and branch_no =" + operatorGrantBranch + ") ) )");
                                }
                                else
                                {
                                    whereStr.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + operatorGrantBranch + " or (trade_type = '1' and branch_no =" + operatorGrantBranch + ") )");
                                }
                            }
                            else
                            {
                                // Other trade types compare c.isviponly of the branch where the
                                // gift was received; value 1 also limits the VIP's home branch to
                                // the granted list.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    whereStr.Append(" AND c.isviponly='0'");
                                }
                                else
                                {
                                    whereStr.Append(" AND c.isviponly='1'");
                                    whereStr.Append(" AND b.branch_no IN(" + operatorGrantBranch + ")");
                                }
                            }
                        }
                    }
                }

                //按操作员授权管理机构控制
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // Runs when vip_otherbranch_qty reads 0 or IsVipOnly is 1, and limits the
                    // first four characters of the receiving branch to the operator's grants.
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(operatorGrantBranch))
                        {
                            // For a header branch the grant value is matched against
                            // branch_header, so gifts received in its subordinate branches are
                            // included.
                            if (IsBranchHeader(currentBranchNo)) {
                                whereStr.Append(" AND left(a.get_branchno,4) IN( select branch_no from t_bd_branch_info where branch_header = " + operatorGrantBranch + " or (trade_type = '1' and branch_no =" + operatorGrantBranch + ") )");
                            }
                            else {
                                whereStr.Append(" AND left(a.get_branchno,4) IN(" + operatorGrantBranch + ")");
                            }
                        }
                        else
                            whereStr.Append(" AND 1=2");
                    }
                }
            }
            // With no fragments the WHERE is left out entirely; otherwise 1=1 gives the leading
            // AND of the first fragment something to attach to.
            string whereConditions = whereStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereStr.ToString()) : "";
            string SqlString = string.Format(initSql, whereConditions);

            return SqlString;
        }
        /// <summary>
        /// 获取总的相关信息
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Aggregates the get_nums column of the report rows into the total.
            string sumSqlString = "SUM(get_nums) AS get_nums";
            return sumSqlString;
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParams = new List<SqlParameter>();
            DateTime? temp;
            // When the conversion yields no value, the early fallback date is used, so the lower
            // bound keeps every row.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                temp = conditions["beginDate"].ToObject<DateTime?>();
                //如果转换失败，只能设置为最小值
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (temp.HasValue)
                    beginDate = temp.Value;

                lstParams.Add(new SqlParameter("@beginDate", beginDate));

            }
            // A blank endDate adds no parameter, matching GetSqlString, which then writes no upper
            // bound.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                temp = conditions["endDate"].ToObject<DateTime?>();
                //如果转换失败，只能设置为最大值
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (temp.HasValue)
                {
                    DateTime input_date = temp.Value;
                    DateTime cre_time = DateTime.Now;
                    // A day before today is stretched to 23:59:59 so the whole day counts, e.g. a
                    // past day at 00:00:00 becomes that day at 23:59:59; today or later uses the
                    // supplied time when one is given, and otherwise gets the same stretch.
                    if (DateTime.Compare(input_date, cre_time.Date) >= 0 && time.HasValue)
                        endDate = time.Value;
                    else
                        endDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                // When the conversion yields no value, the far-future fallback keeps every row
                // under the upper bound.
                lstParams.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            // A missing or null sale_id token gives an empty string, which matches only VIPs whose
            // sale_id is empty.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                lstParams.Add(new SqlParameter("@sale_id", saleId));
            }
            return lstParams;
        }

        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The names are aliases from the query's select list: card ascending, then newest
            // sheet first, then item.
            return "card_id asc,sheet_no desc,item_no asc";
        }
    }
}
