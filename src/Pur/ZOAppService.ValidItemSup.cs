/*
 * Checks whether an item may be bought from the chosen supplier, returning 1 to allow it and 0 to
 * reject it with a reason in msg. When the purchase settings require main suppliers, it finds the
 * item's supplier in the branch price table for self-purchase branches, falls back to checkItemNo,
 * and compares the result with the supplyNo parameter. Otherwise it only confirms that a
 * self-purchase branch has the item active in t_bd_item_self. Branch context is read from
 * queryParams, with defaults for missing keys.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ZOAppService
    {
        /// <summary>
        /// Returns an int flag instead of a bool; msg is written only on rejection.
        /// </summary>
        private int ValidItemSup(string item_no, string curOperId, Dictionary<string, dynamic> queryParams,ref string msg)
        {
            string branch1 = queryParams.ContainsKey("TradeType") ? SIConverter.TryStr(queryParams["TradeType"]) : "0";
            // bool.Parse throws on any text other than true or false, ignoring case.
            bool branch2 = queryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(queryParams["IsBranchLeague"], "false")) : false;
            string branch3 = queryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(queryParams["BranchHeader"]) : "0000";
            string branch4 = queryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(queryParams["CurrentBranchNo"]) : "";

            string validsup = "";        // 主供应商

            if (this._poSetSrv.UseMainSupply())
            {
                //WFC是否控制采购必须用主供应商
                String _supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                validsup = string.Empty;

                // 自采商品除外
                if (!string.IsNullOrEmpty(_supplyNo))
                {
                    // Self-purchase applies when TradeType is "1" or BranchHeader is not "0000";
                    // for example TradeType "0" with BranchHeader "0001" enters this branch.
                    if (branch1 == "1" || branch3 != "0000")
                    {
                        // TradeType "1" uses CurrentBranchNo as the branch; any other case uses
                        // BranchHeader.
                        var valid = new
                        {
                            branchNo = branch1 == "1" ? branch4 : branch3
                        };

                        //取得条件项目
                        var validSup = from bis in this.Repository.t_bd_item_self
                                       join its in this.Repository.t_pc_branch_price
                                       on new { bis.branch_no, bis.item_no } equals new { its.branch_no, its.item_no }
                                       where bis.branch_no == valid.branchNo
                                          && bis.status == "1"
                                          && bis.item_no == item_no
                                       select its.supcust_no;

                        // DefaultIfEmpty makes First yield "" instead of throwing when no row
                        // matches; with several rows the first returned is used.
                        validsup = validSup.DefaultIfEmpty("").First();

                        if (string.IsNullOrEmpty(validsup))
                        {
                            // Falls back to checkItemNo when the branch price table has no
                            // supplier for the item.
                            validsup = this.checkItemNo(item_no, curOperId);
                        }
                    }
                    else
                    {
                        validsup = this.checkItemNo(item_no, curOperId);
                    }

                    // If neither lookup finds a main supplier, the item passes.
                    if (!string.IsNullOrEmpty(validsup))
                    {
                        // Both sides are trimmed so padding does not cause a mismatch; the
                        // comparison is still case-sensitive.
                        if (validsup.Trim() != _supplyNo.Trim())
                        {
                            msg = "该商品【" + item_no + "】的主供应商与当前选择的供应商不符！";
                            return 0;
                        }
                    }
                }
            }
            else
            {
                // 自采商品除外
                if (branch1 == "1" || branch3 != "0000")//自采则 门店采购：shop_negotiation,总部采购：branch_negotiation
                {

                    var valid = new
                    {
                        branchNo = branch1 == "1" ? branch4 : branch3
                    };

                    //取得条件项目
                    var reItem = from its in this.Repository.t_bd_item_self
                                 where its.branch_no == valid.branchNo
                                    && its.item_no == item_no
                                    && its.status == "1"
                                 select its;

                    //检索条件数据；此时才实际执行访问数据库处理
                    List<string> list = reItem.Select(its => its.item_no).ToList<string>();
                    // Non-self-purchase branches skip this check and fall through to return 1.
                    if (list.Count() == 0)
                    {
                        msg = "商品【" + item_no + "】不是加盟商【" + valid.branchNo + "】的自采商品！";
                        return 0;
                    }
                }
            }

            return 1;
        }
    }
}
