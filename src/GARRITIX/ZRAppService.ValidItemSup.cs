/*
 * Decides whether an item can be used with the chosen supplier or branch, returning 1 to accept or
 * 0 to reject with a reason written to msg. When UseMainSupply() is on and a supplier is given,
 * the item's supplier comes from t_pc_branch_price for an active t_bd_item_self row of the chosen
 * branch, or otherwise from checkItemNo, and it must match the given supplier. When it is off, a
 * chosen franchisee or a non-default branch header instead requires an active t_bd_item_self row
 * for the item.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data.Entity;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Transactions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZRAppService
    {
        private int ValidItemSup(string item_no, string curOperId, Dictionary<string, object> queryParams, ref string msg)
        {

            //是否自营的加盟店开单？
            string tradeType = queryParams.ContainsKey("TradeType") ? SIConverter.TryStr(queryParams["TradeType"]) : "0";
            bool isBranchLeague = queryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(queryParams["IsBranchLeague"], "false")) : false;
            // "0000" is the default header and means none was given, so any other value selects
            // the branch-based checks below.
            string branchHeader = queryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(queryParams["BranchHeader"]) : "0000";
            string currBranchNo = queryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(queryParams["CurrentBranchNo"]) : "";


            if (_poSetSrv.UseMainSupply())
            {
                //供应商编号
                var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");

                var item_sup_no = string.Empty;
                // An empty or missing supplyNo skips the whole supplier check, so the item is
                // accepted.
                if (!string.IsNullOrEmpty(supplyNo))
                {

                    //选择了加盟商或者是业态为加盟的门店为自营的加盟商
                    if (tradeType == "1" || branchHeader != "0000")
                    {
                        // TradeType "1" checks the current branch; otherwise the branch header is
                        // used, e.g. header "0102" gives branchNo "0102".
                        var branchNo = tradeType == "1" ? currBranchNo : branchHeader;
                        var dataset5 = from its in this.Repository.t_bd_item_self
                                       join ibs in this.Repository.t_pc_branch_price on new { its.branch_no, its.item_no } equals new
                                                                                                          {
                                                                                                              ibs.branch_no,
                                                                                                              ibs.item_no
                                                                                                          }
                                       where its.branch_no == branchNo && its.status == "1" && its.item_no == item_no
                                       select ibs.supcust_no;
                        // This takes the supcust_no of the first joined row, or "" when no active
                        // row with a branch price exists.
                        item_sup_no = dataset5.DefaultIfEmpty("").First<string>();
                        if (string.IsNullOrEmpty(item_sup_no))
                        {
                            // An empty result, whether no row matched or the supplier was blank,
                            // falls back to the general lookup.
                            item_sup_no = checkItemNo(item_no,curOperId);
                        }

                    }
                    else
                    {
                        item_sup_no = checkItemNo(item_no,curOperId);
                    }


                    // If no supplier is found for the item, it is accepted with any supplyNo.
                    if (!string.IsNullOrEmpty(item_sup_no))
                    {
                        // Both sides are trimmed, so "S01 " and "S01" count as the same supplier.
                        if (item_sup_no.Trim() != supplyNo.Trim())
                        {
                            msg = "该商品【" + item_no + "】的主供应商与当前选择的供应商不符！";
                            return 0;
                        }
                    }
                }
            }
            else
            {
                //选择了加盟商或者是业态为加盟的门店为自营的加盟商
                if (tradeType == "1" || branchHeader != "0000")
                {
                    var branchNo = tradeType == "1" ? currBranchNo : branchHeader;
                    var itemInfoList = (from its in this.Repository.t_bd_item_self
                                       where its.branch_no == branchNo && its.item_no == item_no && its.status == "1"                                       
                                       select its.item_no).ToList();

                    // Only rows with status "1" count, so an inactive record is treated as absent.
                    if (itemInfoList.Count() == 0)
                    {
                        msg = "商品【" + item_no + "】不是加盟商【" + branchNo + "】的自采商品！";
                        return 0;
                    }
                }
            }

            return 1;

        }
    }
}
