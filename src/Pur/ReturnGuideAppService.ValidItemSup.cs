/*
 * Checks whether an item may go on a return guide for the chosen supplier. It returns 1 when the
 * item passes and 0 when it fails, with the reason written to msg. If _poSetSrv.UseMainSupply() is
 * true and a supplyNo is given, it finds the item's main supplier and rejects the item when that
 * supplier differs from supplyNo. Otherwise, when TradeType is "1" or BranchHeader is not "0000",
 * the item must exist with status "1" in that branch's t_bd_item_self rows.
 */
#region
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using Quartz;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
#endregion

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ReturnGuideAppService
    {
        int ValidItemSup(string item_no, string curOperId, Dictionary<string, object> queryParams, ref string msg)
        {


            // A missing key falls back to its default ("0", false, "0000" or ""), so with an empty
            // queryParams neither branch-specific lookup runs.
            var TradeType = queryParams.ContainsKey("TradeType") ? Convert.ToString(SIConverter.TryStr(queryParams["TradeType"])) : "0";
            var IsBranchLeague = (queryParams.ContainsKey("IsBranchLeague") ? Convert.ToBoolean(SIConverter.TryStr(queryParams["IsBranchLeague"],"false")) : false);
            var BranchHeader = queryParams.ContainsKey("BranchHeader") ? Convert.ToString(SIConverter.TryStr(queryParams["BranchHeader"],"0000")) : "0000";
            var supNo = queryParams.ContainsKey("branch_no") ? Convert.ToString(SIConverter.TryStr(queryParams["branch_no"])) : "";
            if (_poSetSrv.UseMainSupply())
            {
                var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(Convert.ToString(queryParams["supplyNo"])) : "";
                if (!String.IsNullOrEmpty(supplyNo))
                {
                    string mainSupplyNo = "";
                    if (TradeType == "1" || BranchHeader != "0000")
                    {
                        // Picks the branch to check against: branch_no when TradeType is "1",
                        // otherwise BranchHeader. For example, TradeType "0" with BranchHeader
                        // "0102" checks branch "0102".
                        var branchNo = TradeType == "1" ? supNo : BranchHeader;
                        // Takes supcust_no from the first branch price row that joins an active
                        // self item of this branch. DefaultIfEmpty("") gives "" when no row
                        // matches, so First does not throw.
                        mainSupplyNo = (from its in Repository.t_bd_item_self
                                           join ibs in Repository.t_pc_branch_price
                                           on new { its.branch_no, its.item_no } equals new { ibs.branch_no, ibs.item_no }
                                           where its.branch_no == branchNo
                                           && its.status == "1"
                                           && its.item_no == item_no
                                           select ibs.supcust_no).DefaultIfEmpty("").First();
                        // An empty result, including an empty stored supcust_no, falls back to
                        // checkItemNo.
                        if (string.IsNullOrEmpty(mainSupplyNo))
                        {
                            mainSupplyNo = checkItemNo(item_no, curOperId);
                        }
                    }
                    else
                    {
                        mainSupplyNo = checkItemNo(item_no, curOperId);
                    }

                    //校验主供应商与入库的供应商是否一致
                    if (!String.IsNullOrEmpty(mainSupplyNo))
                    {
                        // Both values are trimmed so that surrounding spaces alone do not cause a
                        // mismatch. An empty mainSupplyNo skips this check and the item passes.
                        if (mainSupplyNo.Trim() != supplyNo.Trim())
                        {
                            msg = "该商品【" + item_no + "】的主供应商与当前选择的供应商不符！";
                            return 0;
                        }
                    }
                }
            }
            else
            {
                if (TradeType == "1" || BranchHeader != "0000")
                {
                    var branchNo = TradeType == "1" ? supNo : BranchHeader;
                    var items = (from its in Repository.t_bd_item_self
                                 where its.branch_no == branchNo
                                 && its.item_no == item_no
                                 && its.status == "1"
                                 select its.item_no);
                    // Rejects the item when no matching active row exists for this branch.
                    if (items.ToList().Count <= 0)
                    {
                        msg = "商品【" + item_no + "】不是加盟商【" + branchNo + "】的自采商品！";
                        return 0;
                    }
                }
            }
            // Reached only when no check above rejected the item.
            return 1;
        }
    }
}
