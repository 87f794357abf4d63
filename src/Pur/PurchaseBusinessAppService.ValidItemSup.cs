/*
 * Checks whether an item may be bought under the current purchase settings and returns 1 to accept
 * it or 0 to reject it. When main-supplier mode is on and a supplier number is given, it finds the
 * item's main supplier and rejects the item if that supplier differs, putting the reason in msg.
 * For cross-branch trade, it reads the supplier from the target branch's price records and falls
 * back to checkItemNo. Without main-supplier mode, cross-branch trade only needs an active item
 * record at the target branch.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>






    {
        /// <summary>
        /// 验证商品
        /// </summary>
        /// <param name="item_no"></param>
        /// <returns></returns>
        protected int ValidItemSup(string item_no, string curOperId,Dictionary<string, object> queryParams, ref string msg)
        {
            string tradeType = queryParams.ContainsKey("TradeType") ? SIConverter.TryStr(queryParams["TradeType"]) : "0";
            // Any value other than true or false text makes bool.Parse throw; a missing key gives
            // false.
            bool IsBranchLeague = queryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(queryParams["IsBranchLeague"], "false")) : false;//是否是异店进货
            string BranchHeader = queryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(queryParams["BranchHeader"]) : "0000";//异店统一转成总店进货、
            string SupplyFlag = queryParams.ContainsKey("branch_no") ? SIConverter.TryStr(queryParams["branch_no"]) : "";//用来赋值供应商编码

            var item = new { item_no = item_no };
            string supply_no = string.Empty;

            // 获取供应商编号
            if (_poSetSrv.UseMainSupply())
            {
                supply_no = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";

                string itemMainSupply = string.Empty;
                // An empty or missing supplyNo skips the supplier comparison, so the item is
                // accepted.
                if (!string.IsNullOrEmpty(supply_no))
                {
                    // A trade type of 1 reads the branch from branch_no; otherwise a header other
                    // than 0000, such as 0003, is used.
                    if (tradeType == "1" || BranchHeader != "0000")
                    {
                        string branchNo = tradeType == "1" ? SupplyFlag : BranchHeader;
                        // DefaultIfEmpty("") makes First return an empty string when no active
                        // price row joins, which triggers the fallback below.
                        string itemSupply = Repository.t_bd_item_self.
                            Join(Repository.t_pc_branch_price, its => new { branch_no = its.branch_no, item_no = its.item_no },
                                ibs => new { branch_no = ibs.branch_no, item_no = ibs.item_no }, (its, ibs) => new { its, ibs }).
                                Where(h__TransparentIdentifier14 => (h__TransparentIdentifier14.its.branch_no == branchNo) && (h__TransparentIdentifier14.its.status == "1") && (h__TransparentIdentifier14.its.item_no == item.item_no)).
                                Select(h__TransparentIdentifier14 => h__TransparentIdentifier14.ibs.supcust_no).DefaultIfEmpty("").First();

                        if (string.IsNullOrEmpty(itemSupply))//如果没有成本价，约定【供应商编码】长度为0为找不到供应商
                        {
                            itemSupply = checkItemNo(item.item_no, curOperId);// 检查商品供应商
                        }
                        itemMainSupply = itemSupply;
                    }
                    else
                    {
                        itemMainSupply = checkItemNo(item.item_no, curOperId);
                    }
                    // An empty main supplier is not treated as a mismatch, so the item passes.
                    if (!string.IsNullOrEmpty(itemMainSupply))
                    {
                        // Both sides are trimmed, so "S01 " matches "S01".
                        if (itemMainSupply.Trim() != supply_no.Trim())
                        {
                            msg = "该商品【" + item.item_no + "】的主供应商与当前选择的供应商不符！";
                            return 0;
                        }
                    }
                }
            }
            else
            {
                if (tradeType == "1" || BranchHeader != "0000")
                {
                    string branchNo = tradeType == "1" ? SupplyFlag : BranchHeader;
                    // Only the existence of an active row matters here; the item numbers
                    // themselves are not used.
                    var itemNoList = Repository.t_bd_item_self.Where(its => its.branch_no == branchNo && its.item_no == item.item_no && its.status == "1").Select(its => its.item_no).ToList();
                    if (itemNoList.Count == 0)
                    {
                        return 0;
                    }
                }
            }
            return 1;
        }
    }
}
