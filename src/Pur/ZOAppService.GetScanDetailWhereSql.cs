/*
 * Builds the extra SQL filter text for scanning detail rows aliased rs, starting from request
 * parameters with defaults for missing keys. Rows with sale flag 2 or 3 are always excluded. When
 * the main-supply setting is on and a supplier is given, rows are limited to that supplier, either
 * directly or through the branch's own-item and branch-price tables. A direction filter on the
 * item's direct value is then added, chosen from the login kind, the center in/out setting and the
 * stock branch's trade type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Pur.Contract;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.GARRITIX;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 卖场直接收发
    /// </summary>
    public partial class ZOAppService
    {
        protected override string GetScanDetailWhereSql(Dictionary<string, dynamic> dicQueryParams, string curOperId, string curBranchNo)
        {
            // Missing keys fall back to trade type "0", not a league branch, header "0000", an
            // empty login branch and no area login.
            string trade_type = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            bool is_branch_league = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string curBrand_header = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            string loginBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";
            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;

            // Only the first four characters of this value are used in the branch lookup below, so
            // the default "000001" looks up branch "0000".
            string branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";
            //库存查询条件过滤
            StringBuilder wher = new StringBuilder();
            // Every clause begins with " and", so the caller places the result after an existing
            // condition.
            wher.Append(" and( not rs.sale_flag in( '2', '3' ) ) ");
            if (_poSetSrv.UseMainSupply())
            {

                if (dicQueryParams.ContainsKey("supplyNo"))
                {
                    string supply = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                    if (!string.IsNullOrEmpty(supply))
                    {
                        // Doubling single quotes keeps the supplier inside its quoted SQL literal.
                        supply = supply.Replace("'", "''");
                        if (is_branch_league)
                        {
                            // Trade type "1" takes prices from the login branch; any other value
                            // uses the branch header.
                            string branchNo = trade_type == "1" ? loginBranchNo : curBrand_header;
                            branchNo = branchNo == null ? null : branchNo.Replace("'", "''");
                            wher.AppendFormat(" and exists(select top 1 1 from t_bd_item_self as s where s.branch_no = '{0}' and s.item_no = rs.item_no and s.status = '1') ", branchNo);
                            wher.AppendFormat(" and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = rs.item_no and pc.supcust_no = '{1}') ", branchNo, supply);
                        }
                        else
                        {
                            wher.AppendFormat(" and rs.supcust_no = '{0}'", supply);
                        }
                    }
                }
            }

            //追加需要的方向过滤
            //先获得门店类型
            string dirs = string.Empty;
            // With no matching branch, b_info is null and every trade type test below is false.
            var b_info = this.Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == branch_stock.Substring(0,4));
            if (loginBranchNo == "0000" || isAreaLogin)
            {
                if (_poSetSrv.BranchInOutByCenter())
                {
                    // With center control and a trade type other than "0" or "3", dirs stays empty
                    // and no direction filter is added.
                    if (b_info?.trade_type == "0")
                    {
                        dirs = "0,2,3";
                    }
                    if (b_info?.trade_type == "3")
                    {
                        dirs = "1,2,3";
                    }
                }
                else
                {
                    dirs = "0,2,3";
                }
            }
            else
            {
                // Other logins only restrict non-league branches of trade type "3".
                if (!is_branch_league && b_info?.trade_type == "3")
                {
                    dirs = "1,2";
                }
            }
            if (!string.IsNullOrEmpty(dirs))
            {
                // dirs is always one of the fixed lists above, placed directly into the IN list.
                wher.Append(" and (select direct from t_bd_item_info where item_no = rs.item_no) in (" + dirs + ") ");
            }
            return wher.ToString();
        }

    }
}
