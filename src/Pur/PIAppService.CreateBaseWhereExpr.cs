/*
 * Turns a dictionary of query parameters into a list of LINQ filter expressions over InnerItemInfo
 * and returns them uncombined. Every list begins with a sale_flag filter. A supplier filter is
 * added when the main-supply setting is on and supplyNo is non-empty. A filter on the item's
 * direct value is added when the head-office, area-login or store branch rules produce a range.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService

    {
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // A missing TradeType becomes "0"; only "1" changes which branch the league supplier
            // filter uses.
            var tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            #region 单据发起地，明确表单（是否联营单、总部仓库、门店）的发起地，商品的可见范围
            string currentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";
            // bool.Parse throws on any text other than true or false, ignoring case; an absent key
            // gives false.
            var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ?
                bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false"))
                : false;//为空的情况:进货单、外购入库单、直配（由门店发起的直配、总部发起（联营与非联营直配分别是联营单与进货单）
            // The branch header defaults to "0000" and is used only by the league supplier filter
            // when tradeType is not "1".
            string floor_no_query = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            #endregion
            // branchNo defaults to "000001"; later steps use only its first four characters.
            string branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";
            //查询实体InnerItemInfo的条件组合
            List<Expression<Func<InnerItemInfo, bool>>> innerExpr = new List<Expression<Func<InnerItemInfo, bool>>>();
            // Items with sale_flag "2" or "3" are always excluded, whatever the other parameters
            // are.
            innerExpr.Add(t => t.sale_flag != "2" && t.sale_flag != "3");
            if (_poSetSrv.UseMainSupply())
            {
                if (dicQueryParams.ContainsKey("supplyNo"))
                {
                    string supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                    if (!string.IsNullOrEmpty(supplyNo))
                    {
                        if (isBranchLeague)
                        {
                            // Example: tradeType "1" with CurrentBranchNo "0102" checks branch
                            // "0102"; any other tradeType checks BranchHeader, or "0000" when it
                            // is absent.
                            var branchinfo = new
                            {
                                branchNo = tradeType == "1" ? currentBranchNo : floor_no_query
                            };
                            // For league documents an item must have a self record with status "1"
                            // and a price row for this supplier at the same branch.
                            innerExpr.Add(t => Repository.t_bd_item_self.Where(s => s.branch_no == branchinfo.branchNo
                             && t.item_no == s.item_no && s.status == "1").Any()
                                   && Repository.t_pc_branch_price.Where(pc => pc.branch_no == branchinfo.branchNo
                                       && pc.item_no == t.item_no && pc.supcust_no == supplyNo).Any());
                        }
                        else
                        {
                            // The branch price is checked at the four-character branch only, for
                            // this supplier.
                            innerExpr.Add(t => Repository.t_pc_branch_price.Where(p => p.branch_no == branch_stock.Substring(0, 4)
                                && p.item_no == t.item_no && p.supcust_no == supplyNo).Any());
                        }
                    }
                }
            }
            // An empty range means no direct filter is added.
            string range = string.Empty;
            // Looks up the branch by the first four characters of branchNo, so "000001" gives
            // "0000". With no matching branch, the trade_type checks below match nothing.
            var branchInfo = this.Repository.t_bd_branch_info.Where(t => t.branch_no == branch_stock.Substring(0, 4)).FirstOrDefault();
            // The head-office branch "0000" and area logins follow the same rules.
            if (currentBranchNo == "0000" || isAreaLogin)
            {
                if (_poSetSrv.BranchInOutByCenter())
                {
                    // When branch in/out goes through the center, trade_type "0" allows "0,2,3"
                    // and "3" allows "1,2,3"; any other trade_type leaves the range empty.
                    if (branchInfo?.trade_type == "0")
                    {
                        range = "0,2,3";
                    }
                    if (branchInfo?.trade_type == "3")
                    {
                        range = "1,2,3";
                    }
                }
                else
                {
                    // Without center in/out, head office always allows "0,2,3".
                    range = "0,2,3";
                }

            }
            else
            {
                // A non-league store whose branch trade_type is "2" or "3" allows "1,2,3".
                if (!isBranchLeague && (branchInfo?.trade_type == "3" || branchInfo?.trade_type == "2"))
                {
                    range = "1,2,3";
                }
            }

            if (!string.IsNullOrEmpty(range))
            {
                // IndexOf makes this a substring test. For example, direct "2" is found in "0,2,3"
                // at index 2 and passes, while direct "1" returns -1 and is excluded.
                innerExpr.Add(a => Repository.t_bd_item_info.Where(b => a.item_no == b.item_no
                    && range.IndexOf(b.direct) > -1).Any());
            }
            return innerExpr;
        }

    }
}
