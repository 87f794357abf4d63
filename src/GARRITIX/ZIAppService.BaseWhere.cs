/*
 * Builds a list of filter expressions over InnerItemInfo rows from a dictionary of query
 * parameters, using fixed defaults for missing keys. A sale_flag filter is always added. A
 * supplier filter is added when the main-supply setting is on and a non-empty supplyNo is given. A
 * shipping-direction filter is added when the branch role and the branch_info trade type produce a
 * range.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService
    {
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var TradeTypeLast = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // bool.Parse throws FormatException when the value is anything other than "true" or
            // "false" (case-insensitive).
            var IsBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            var headerLast = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            var currentBLast = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";
            var IsAreaLoginLast = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            //判断是否总仓，门店是否能调其它门店的库存

            List<Expression<Func<InnerItemInfo, bool>>> exprs = new List<Expression<Func<InnerItemInfo, bool>>>();
            // Only the first four characters of branch_stock are used below, to find the branch
            // row and the price rows; with the default "000001" that is "0000".
            var branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";
            exprs.Add(t => t.sale_flag != "2" && t.sale_flag != "3");
            if (_poSetSrv.UseMainSupply() && dicQueryParams.ContainsKey("supplyNo"))
            {
                var supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                if (!string.IsNullOrEmpty(supplyNo))
                {
                    if (IsBranchLeague == true)
                    {
                        // Example: TradeType "1" with CurrentBranchNo "0102" filters on 0102; any
                        // other trade type filters on the BranchHeader value, which defaults to
                        // "0000".
                        var branchNo = TradeTypeLast == "1" ? currentBLast : headerLast;
                        exprs.Add(t => Repository.t_bd_item_self.Any(a => a.branch_no == branchNo && a.item_no == t.item_no && a.status == "1") && Repository.t_pc_branch_price.Any(p => p.branch_no == branchNo && p.item_no == t.item_no && p.supcust_no == supplyNo));
                    }
                    else
                    {
                        // When a price row has no supplier, the item's main_supcust takes its
                        // place, so such items can still match supplyNo.
                        exprs.Add(t => Repository.t_pc_branch_price.Any(q => q.branch_no == branch_stock.Substring(0, 4) && q.item_no == t.item_no && (q.supcust_no ?? t.main_supcust) == supplyNo));
                    }
                }
            }

            //查询门店的发货范围，门店下查其它门店的库存，需要满足对方门店的发货范围
            var branchInfo = Repository.t_bd_branch_info.Where(x => x.branch_no == branch_stock.Substring(0, 4)).FirstOrDefault();
            var range = string.Empty;
            // A branch without a branchInfo row (such as the default "0000") matches no trade
            // type below.
            if (currentBLast == "0000" || IsAreaLoginLast == true)
            {
                //是否启用库存中心管理
                if (_poSetSrv.BranchInOutByCenter())
                {
                    if (branchInfo?.trade_type == "0")
                    {
                        //库存查询的是中心的，库存还是向下级门店发货
                        range = "0,2,3";
                    }
                    if (branchInfo?.trade_type == "3")
                    {
                        //库存查询的是前场的，库存还是向上级门店发货
                        range = "1,2,3";
                    }
                }
                else
                {
                    range = "0,2,3";
                }
            }
            else
            {
                if ((IsBranchLeague == false) && (branchInfo?.trade_type == "3" || branchInfo?.trade_type == "2"))
                {
                    //如果查询的是批发仓或大仓库，则范围只能为往当前门店发货
                    range = "1,2,3";
                }
            }
            //发货范围
            if (!string.IsNullOrEmpty(range))
            {
                // range is a comma-joined list, and IndexOf checks whether direct occurs in it.
                // With "0,2,3", direct "2" matches at index 2, while "1" gives -1 and is excluded.
                exprs.Add(t => Repository.t_bd_item_info.Any(a => a.item_no == t.item_no && range.IndexOf(a.direct) != -1));
            }
            // Each expression is a separate condition; this method does not combine them.
            return exprs;
        }
    }
}
