/*
 * Checks whether an item may be placed on an order under the supplier rules, returning 1 when it
 * passes and 0, with a message in msg, when it fails. A configuration switch picks the mode:
 * either the item's main supplier must match the chosen supplyNo, or, for purchase orders and
 * franchise-head orders, the item must be an active self-purchase item of the relevant branch.
 */
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur {
    public partial class YXAppService

 {

        /// <summary>
        /// msg is written only on failure. The result is always 0 or 1.
        /// </summary>
        private int ValidItemSup(string item_no, string curOperId, Dictionary<string, object> queryParams, ref string msg) {
            var tradeType = queryParams.ContainsKey("TradeType") ? SIConverter.TryStr(queryParams["TradeType"]) : "0";//订单类型
            var branchLague = queryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(queryParams["IsBranchLeague"], "false")) : false;//是否加盟商
            // "0000" means the order did not come from a franchise head store, so it does not
            // trigger the branch rules below.
            var branchHeader = queryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(queryParams["BranchHeader"]) : "0000";//加盟商总店            
            var branch_no = queryParams.ContainsKey("branch_no") ? SIConverter.TryStr(queryParams["branch_no"]) : "";//加盟商(加载行商品数据中得到)

            if (_yxSetSrv.UseMainSupply())
            {
                #region 供应商商品验证
                var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                var defSup = "";
                // With no supplyNo in the parameters, the supplier match is skipped and the item
                // passes.
                if (!string.IsNullOrEmpty(supplyNo))
                {
                    if (tradeType == "1"|| branchHeader!="0000")
                    {//采购订单或连锁加盟总店出的单，取加盟商的主供应商
                        // For example, TradeType "0" with BranchHeader "B01" looks up branch
                        // "B01", while TradeType "1" uses the row's branch_no.
                        var branchNo = tradeType == "1" ? branch_no : branchHeader;
                        // Reads the branch price supplier (supcust_no) for the branch's active
                        // ("1") self-purchase row of this item.
                        var itemInfoQuery = this.Repository.t_bd_item_self.Join(this.Repository.t_pc_branch_price, its => new { branch_no = its.branch_no, item_no = its.item_no }, ibs => new { branch_no = ibs.branch_no, item_no = ibs.item_no }, (its, ibs) => new { its = its, ibs = ibs }).Where(joined => (((joined.its.branch_no == branchNo) && (joined.its.status == "1")) && (joined.its.item_no == item_no))).Select(joined => joined.ibs.supcust_no);
                        // Yields "" when no row matches, which leads to the checkItemNo fallback.
                        defSup = itemInfoQuery.DefaultIfEmpty<string>("").First();
                        //也许加盟商没有维护配送供应商
                        if (string.IsNullOrEmpty(defSup))
                        {
                            defSup = checkItemNo(item_no, curOperId);
                        }
                    }
                    else
                    {
                        defSup = checkItemNo(item_no, curOperId);
                    }
                    // An empty default supplier means the main supplier is unknown, so the item is
                    // accepted.
                    if (!string.IsNullOrEmpty(defSup))
                    {
                        if (defSup.Trim() != supplyNo.Trim())
                        {
                            msg = $"该商品【{item_no}】的主供应商与当前选择的供应商不符！";
                            return 0;
                        }
                    }
                }
                #endregion
            }
            else
            {
                #region 是否采购或加盟商总店出订单
                if (tradeType == "1"|| branchHeader!="0000")
                {//采购订单或连锁加盟总店出的单 验证是否加盟商自采商品
                    var branchNo = tradeType == "1" ? branch_no : branchHeader;
                    // Only an active self-purchase row for that branch and item is required.
                    var itemQuery=this.Repository.t_bd_item_self.Where(its => ((its.branch_no == branchNo) && (its.item_no == item_no)) && (its.status == "1")).Select(its => its.item_no);
                    var items = itemQuery.ToList();

                    if (items.Count() == 0)
                    {
                        msg = $"商品【{item_no}】不是加盟商【{branchNo}】的自采商品！";
                        return 0;
                    }

                }
                #endregion
            }




            // Reached when every check that applies has passed.
            return 1;
        }
    }
}
