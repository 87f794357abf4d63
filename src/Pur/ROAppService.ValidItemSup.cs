/*
 * Decides whether an item may be added for the chosen supplier or franchise branch, returning 1 to
 * allow it and 0 to reject it, with the reason written to msg. It reads the trade type, branch
 * codes and supplier from queryParams, using defaults when a key is missing. It then runs the
 * first check enabled in _poSetSrv, in this order: main supplier, head-office main supplier,
 * branch main supplier, or else a franchise self-purchase check.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web.UI.WebControls;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService

    {
        /// <summary>
        /// 验证当前商品是否属于供应商的(已用于添加时商品的时候)
        /// </summary>
        private int ValidItemSup(string item_no, string curOperId, Dictionary<string, dynamic> queryParams, ref string msg)
        {
            // A missing TradeType counts as "0"; only "1" selects the franchise branch taken from
            // BranchNo below.
            string tradeType = queryParams.ContainsKey("TradeType") ? SIConverter.TryStr(queryParams["TradeType"]) : "0";

            bool _IsBranchLeague = queryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(queryParams["IsBranchLeague"], "false")) : false;

            // "0000" is handled as the group head; any other code sends the lookups to that
            // branch.
            string CurrentBranchNo = queryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(queryParams["BranchHeader"]) : "0000";

            #region 获取供应商信息
            // Read from the CurrentBranchNo key and used only when tradeType is "1".
            string BranchNo = queryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(queryParams["CurrentBranchNo"]) : "";

            if (_poSetSrv.UseMainSupply())
            {
                string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                if (!string.IsNullOrEmpty(supplyNo))
                {
                    #region  验证供应商
                    var mainSup = "";
                    // For example, tradeType "0" with BranchHeader "0012" checks branch 0012,
                    // while BranchHeader "0000" goes to the group lookup.
                    if (tradeType == "1" || CurrentBranchNo != "0000")
                    {
                        var euu = new { itemno = item_no, branchNo = tradeType == "1" ? BranchNo : CurrentBranchNo };
                        //查询加盟商-商品表
                        var branchItem = from its in Repository.t_bd_item_self
                                         join ibs in Repository.t_pc_branch_price
                                          on new { PK1 = its.branch_no, PK2 = its.item_no }
                                      equals new { PK1 = ibs.branch_no, PK2 = ibs.item_no }
                                         where its.branch_no == euu.branchNo
                                         && its.status == "1"
                                         && its.item_no == euu.itemno
                                         select ibs;

                        // Takes supcust_no from the first matching branch price row of an active
                        // self-item, or "" when no row matches.
                        mainSup = branchItem.Select(o => o.supcust_no).DefaultIfEmpty("").First();
                        if (string.IsNullOrEmpty(mainSup))
                        {
                            // With no branch-level supplier, falls back to checkItemNo for the
                            // item.
                            mainSup = checkItemNo(euu.itemno, curOperId);
                        }
                    }
                    else
                    {
                        //如果是集团查询集团表
                        mainSup = checkItemNo(item_no, curOperId);
                    }

                    // An empty main supplier puts no limit on the item, so it passes.
                    if(!string.IsNullOrEmpty(mainSup))
                    {
                        // Both codes are trimmed, so "S01 " and "S01" compare as equal.
                        if(mainSup.Trim() != supplyNo.Trim())
                        {
                            msg = "该商品【" + item_no + "】的主供应商与当前选择的供应商不符！";
                            return 0;
                        }
                    }
                    #endregion
                }
            }
            else if (_poSetSrv.UseMainSupplyHead())
            {
                string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                // ValidateMainSupplyHead writes its own message to msg when it rejects the item.
                if (!ValidateMainSupplyHead(supplyNo, item_no, ref msg))
                {
                    return 0;
                }
            }
            else if (_poSetSrv.UseMainSupplyBranch())
            {
                // Reads the branchNo key, which is separate from BranchHeader and CurrentBranchNo.
                string branch = queryParams.ContainsKey("branchNo") ? SIConverter.TryStr(queryParams["branchNo"]) : "";

                string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";

                if (!ValidateMainSupplyBranch(branch, supplyNo, item_no, ref msg))
                {
                    return 0;
                }
            }
            else
            {
                // With no main-supplier setting, a group-head request whose trade type is not "1"
                // gets no check and returns 1.
                if (tradeType == "1" || CurrentBranchNo != "0000")
                {
                    var euu = new { itemno = item_no, branchNo = tradeType == "1" ? BranchNo : CurrentBranchNo };

                    var its = Repository.t_bd_item_self;
                    var items = from its1 in its
                                where its1.branch_no == euu.branchNo
                                && its1.status == "1"
                                && its1.item_no == euu.itemno
                                select its1.item_no;

                    // Counts active (status "1") self-purchase rows for the item in that branch;
                    // zero rejects it.
                    var plancount = items.ToList().Count;
                    if (plancount == 0)
                    {
                        msg = "商品【" + euu.itemno + "】不是加盟商【" + euu.branchNo + "】的自采商品！";
                        return 0;
                    }
                }
            }

            #endregion

            // Reached when the active check passes or no check applies.
            return 1;
        }

    }
}
