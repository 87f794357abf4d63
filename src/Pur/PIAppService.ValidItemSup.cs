/*
 * Checks whether an item may be added to a purchase document against the selected supplier,
 * returning 1 when it passes and 0 with a message in msg when it fails. Inputs come from
 * queryParams with fallback defaults. The first purchasing setting from _poSetSrv that is enabled
 * decides the check: main supplier, head-office main supplier, branch main supplier, or otherwise
 * an active self-purchase item check. The head-office and branch checks are delegated to helper
 * methods that fill msg.
 */
using Gma.QrCodeNet.Encoding.Internal;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;



namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService
    {

        /// <summary>
        /// Returns an int flag rather than a bool; callers read 0 as rejected and then use msg.
        /// </summary>
        private int ValidItemSup(string item_no, string curOperId,
            Dictionary<string, object> queryParams, ref string msg)
        {
            // Missing keys fall back to TradeType "0", BranchHeader "0000" and an empty
            // CurrentBranchNo.
            var tradeType = queryParams.ContainsKey("TradeType") ? SIConverter.TryStr(queryParams["TradeType"]) : "0";
            var isBranchLeague = queryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(queryParams["IsBranchLeague"], "false")) : false;
            var branchHeader = queryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(queryParams["BranchHeader"]) : "0000";
            var currentBranchNo = queryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(queryParams["CurrentBranchNo"]) : "";
            string supcustNo;
            if (_poSetSrv.UseMainSupply()) //业绩归属总部 按超联盟驻店设置判断
            {


                // An empty or missing supplyNo skips the main-supplier comparison entirely, so the
                // item passes.
                supcustNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                string supplyNo = string.Empty;
                if (!string.IsNullOrEmpty(supcustNo))

                {
                    // A branch-level lookup is used when TradeType is "1" (current branch) or a
                    // non-"0000" header is given. For example, TradeType "0" with header "0101"
                    // looks up branch "0101".
                    if (tradeType == "1" || branchHeader != "0000")
                    {
                        var branchNo = tradeType == "1" ? currentBranchNo : branchHeader;
                        var supNos = from its in Repository.t_bd_item_self
                                     join ibs in Repository.t_pc_branch_price
                                     on new { its.branch_no, its.item_no } equals new { ibs.branch_no, ibs.item_no }
                                     where its.branch_no == branchNo
                                     && its.status == "1"
                                     && its.item_no == item_no
                                     select ibs.supcust_no;
                        // DefaultIfEmpty("") turns "no matching row" into an empty string. Only
                        // the first joined supplier is used, in no specified order.
                        string item = supNos.DefaultIfEmpty("").First();
                        if (string.IsNullOrEmpty(item))
                        {
                            // With no branch price supplier, the supplier from checkItemNo is used
                            // instead.
                            item = checkItemNo(item_no, curOperId);
                        }
                        supplyNo = item;
                    }
                    else
                    {
                        supplyNo = checkItemNo(item_no, curOperId);
                    }

                    //item为null说明不存在中台商品
                        if (!string.IsNullOrEmpty(supplyNo))
                    {
                        // The comparison trims both values but is case-sensitive. An empty
                        // supplyNo means no main supplier was found, and the item is accepted.
                        if (supplyNo.Trim() != supcustNo.Trim())
                        {

                            msg = $"该商品【{item_no}】的主供应商与当前选择的供应商不符！";
                            return 0;

                        }
                    }
                }


            }
            else if (_poSetSrv.UseMainSupplyHead())
            {
                var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                if (!ValidateMainSupplyHead(supplyNo, item_no, ref msg))
                {
                    return 0;
                }
            }
            else if (_poSetSrv.UseMainSupplyBranch())
            {
                // This setting reads the "branchNo" key, not CurrentBranchNo.
                var branchNo = queryParams.ContainsKey("branchNo") ? SIConverter.TryStr(queryParams["branchNo"]) : "";
                var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                if (!ValidateMainSupplyBranch(branchNo, supplyNo, item_no, ref msg))
                {
                    return 0;
                }
            }
            else
            {
                // With no main-supplier setting, only branch-level trades require the item to be
                // an active ("1") self-purchase item of that branch. Head-office trades pass
                // unchecked.
                if (tradeType == "1" || branchHeader != "0000")
                {
                    var branchNo = tradeType == "1" ? currentBranchNo : branchHeader;
                    //获取当前机构下（如果是总公司则直接是当前机构，分公司则为当前分公司下单店+加盟商），所有与当前传入的商品编码一致的商品编码
                    //如果商品编码集合数量为0，报错商品***不属于***机构下的自采商品 
                    var itemNos = (from its in Repository.t_bd_item_self
                                   where its.branch_no == branchNo
                                   && its.item_no == item_no
                                   && its.status == "1"
                                   select its.item_no).ToList();


                    if (itemNos.Count == 0)
                    {

                        msg = $"商品【{item_no}】不是加盟商【{branchNo}】的自采商品！";
                        return 0;
                    }
                }
            }

            // Reached when no enabled check rejected the item.
            return 1;
        }


    }
}
