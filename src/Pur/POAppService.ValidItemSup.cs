/*
 * Checks whether an item may be purchased from the chosen supplier, returning 1 to accept and 0 to
 * reject with a reason written to msg. Purchase settings are tested in order (main supplier, head
 * main supplier, branch main supplier) and the first enabled one decides which check runs. With
 * none enabled, a franchise branch may only order items it has marked as self-purchased.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService
    {
        private int ValidItemSup(string item_no, string curOperId, Dictionary<string, object> queryParams, ref string msg)
        {
            // Missing keys fall back to defaults. A header of "0000" together with a trade type
            // other than "1" marks the old headquarters mode.
            string tradeType = queryParams.ContainsKey("TradeType") ? SIConverter.TryStr(queryParams["TradeType"]) : "0";
            // bool.Parse throws a FormatException if the stored value is anything other than a
            // true/false string.
            bool isBranchLeague = queryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(queryParams["IsBranchLeague"], "false")) : false;
            string branchHeader = queryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(queryParams["BranchHeader"]) : "0000";
            string currentBranchNo = queryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(queryParams["CurrentBranchNo"]) : "";
            // When the main supplier setting is on, the head and branch variants below are never
            // consulted.
            if (_poSetSrv.UseMainSupply())
            {
                // If no supplier is passed, this mode skips the check entirely and accepts the
                // item.
                string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                string mainSupplyNo = string.Empty;
                if (!string.IsNullOrEmpty(supplyNo))
                {
                    if (tradeType == "1" || branchHeader != "0000")//区分新旧总部客户模式
                    {
                        // Trade type "1" looks up the current branch and otherwise the header
                        // branch. For example, trade type "0" with header "0012" resolves to
                        // branch "0012".
                        var model = new
                       {
                           item_no = item_no,
                           branchNo = tradeType == "1" ? currentBranchNo : branchHeader
                       };
                        // Joins the branch's active self-purchase record to that branch's price
                        // row for the item. It takes the first supplier found, or an empty string
                        // when no row matches.
                        mainSupplyNo = (from its in Repository.t_bd_item_self
                                        join ibs in Repository.t_pc_branch_price
                                        on new { its.branch_no, its.item_no } equals new { ibs.branch_no, ibs.item_no }
                                        where its.branch_no == model.branchNo && its.status == "1" && its.item_no == model.item_no
                                        select ibs.supcust_no).DefaultIfEmpty("").First();

                        // With no branch-level supplier, falls back to the supplier returned by
                        // checkItemNo.
                        if (string.IsNullOrEmpty(mainSupplyNo))
                        {
                            mainSupplyNo = checkItemNo(model.item_no, curOperId);//如果加盟商为商品设置主供应商那么呢就只有加盟商管理
                        }
                    }
                    else
                    {
                        mainSupplyNo = checkItemNo(item_no, curOperId);//如果加盟商为商品设置主供应商那么呢就只有加盟商管理
                    }
                    // An empty main supplier means nothing restricts the choice, so the item
                    // passes.
                    if (!string.IsNullOrEmpty(mainSupplyNo))
                    {
                        // Surrounding spaces are ignored when comparing the two supplier numbers.
                        if (mainSupplyNo.Trim() != supplyNo.Trim())
                        {
                            msg = "该商品【" + item_no + "】的主供应商与当前选择的供应商不符！";
                            return 0;
                        }
                    }
                }
            }
            //业务单组合功能启用主供应商
            else if(_poSetSrv.UseMainSupplyHead())
            {
                string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                // A false result rejects the item with 0.
                if (!ValidateMainSupplyHead(supplyNo, item_no, ref msg))
                {
                    return 0;
                }
            }
            else if(_poSetSrv.UseMainSupplyBranch())
            {
                string branchNo = queryParams.ContainsKey("branchNo") ? SIConverter.TryStr(queryParams["branchNo"]) : "";
                string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                if (!ValidateMainSupplyBranch(branchNo, supplyNo, item_no, ref msg))
                {
                    return 0;
                }
            }
            else //不启用主供应商（SC6.47.1028增加由SC配置的启用自采模式）
            {
                // In old headquarters mode this branch has no check, and the item is accepted.
                if (tradeType == "1" || branchHeader != "0000")//区分新旧总部客户模式
                {
                    var model = new
                    {
                        item_no = item_no,
                        branchNo = tradeType == "1" ? currentBranchNo : branchHeader
                    };
                    //启用自采模式
                    var data = (from its in Repository.t_bd_item_self
                                where its.branch_no == model.branchNo && its.item_no == model.item_no && its.status == "1"
                                select its.item_no).ToList();

                    // No active self-purchase record for this branch and item means the item is
                    // rejected.
                    if (data.Count() == 0)
                    {
                        msg = "商品【" + item_no + "】不是加盟商【" + model.branchNo + "】的自采商品！";
                        return 0;
                    }
                }
            }
            return 1;
        }
    }
}
