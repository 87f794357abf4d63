/*
 * Checks whether an item may be used with the supplier or branch in the query parameters,
 * returning 1 when it passes and 0 with an explanatory message in msg when it fails. The service
 * setting UseMainSupply chooses the check: either the item's main supplier must match the chosen
 * supplier, or the item must be self-purchased by the relevant branch.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EF = EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using System.Net.Http;
using Newtonsoft.Json;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Pur;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService

    {
        private int ValidItemSup(string item_no, string curOperId, Dictionary<string, object> queryParams, ref string msg)
        {
            string TradeType = queryParams.ContainsKey("TradeType") ? queryParams["TradeType"].TryStr() : "0";
            // The parsed IsBranchLeague value is never read below.
            bool IsBranchLeague = queryParams.ContainsKey("IsBranchLeague") ? Convert.ToBoolean(queryParams["IsBranchLeague"].TryStr("false")) : false;
            // "0000" is the default, and any other header value turns on the branch-specific
            // lookups below even when TradeType is not "1".
            string BranchHeader = queryParams.ContainsKey("BranchHeader") ? queryParams["BranchHeader"].TryStr() : "0000";
            string strBranchHeader = BranchHeader;
            string strCurrentBranchNo = queryParams.ContainsKey("CurrentBranchNo") ? queryParams["CurrentBranchNo"].TryStr() : "";

            if (this._poSetSrv.UseMainSupply())
            {
                string strSupNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");
                string strItemMainSupNo = string.Empty;

                // With no supplyNo given, the supplier check is skipped and the method returns 1.
                if (!string.IsNullOrEmpty(strSupNo))
                {
                    // The branch used is CurrentBranchNo when TradeType is "1", otherwise
                    // BranchHeader; for example TradeType "0" with header "0012" queries branch
                    // 0012.
                    if (TradeType == "1" || strBranchHeader != "0000")
                    {
                        var query = from its in this.Repository.t_bd_item_self
                                    join ibs in this.Repository.t_pc_branch_price on
                                                       new { branch_no = its.branch_no, item_no = its.item_no } equals
                                                       new { branch_no = ibs.branch_no, item_no = ibs.item_no }
                                    where its.branch_no == (TradeType == "1" ? strCurrentBranchNo : strBranchHeader) && its.status == "1" && its.item_no == item_no
                                    select ibs.supcust_no;
                        // DefaultIfEmpty("") makes First yield an empty string instead of throwing
                        // when no active self-purchase price row exists, which triggers the
                        // checkItemNo fallback.
                        string strSname = query.DefaultIfEmpty("").First();
                        if (string.IsNullOrEmpty(strSname))
                        {
                            strSname = checkItemNo(item_no, curOperId);
                        }

                        strItemMainSupNo = strSname;

                    }
                    else
                    {
                        strItemMainSupNo = checkItemNo(item_no, curOperId);
                    }

                    // If no main supplier is found, the item is accepted.
                    if (!string.IsNullOrEmpty(strItemMainSupNo))
                    {
                        // Comparison trims both sides but stays case-sensitive, so "S01 " matches
                        // "S01".
                        if (strItemMainSupNo.Trim() != strSupNo.Trim())
                        {
                            msg = "该商品【" + item_no + "】的主供应商与当前选择的供应商不符！";
                            return 0;
                        }
                    }

                }
            }
            else
            {
                //判断商品是否是此加盟商自采
                if (TradeType == "1" || strBranchHeader != "0000")
                {
                    var sql = from its in this.Repository.t_bd_item_self
                              where its.branch_no == (TradeType == "1" ? strCurrentBranchNo : strBranchHeader) && its.item_no == item_no && its.status == "1"
                              select its.item_no;
                    var its_list = sql.ToList();
                    // No active self-purchase row for this item and branch fails the check.
                    if (its_list.Count() == 0)
                    {
                        msg = "商品【" + item_no + "】不是加盟商【" + (TradeType == "1" ? strCurrentBranchNo : strBranchHeader) + "】的自采商品！";
                        return 0;
                    }
                }

            }
            // Every path that did not return 0 above reaches here.
            return 1;
        }
    }
}
