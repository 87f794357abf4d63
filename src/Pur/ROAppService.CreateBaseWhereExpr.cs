/*
 * Builds a list of LINQ filter expressions over InnerItemInfo from a query-parameter dictionary.
 * It first reads the parameters, falling back to defaults. When the main-supply setting is on, it
 * adds a supplier filter. It then picks a comma-separated set of item direct codes from the stock
 * branch's trade type and the login context. If that set is non-empty, it adds a filter that keeps
 * only items whose t_bd_item_info.direct appears in it. The expressions capture local variables
 * and Repository tables, so they run inside whatever query later consumes them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;



namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Missing keys fall back to defaults: trade type "0", branch header "0000", an empty
            // current branch, and false for both flags.
            string trad_type = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            bool isbranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? SIConverter.Parse<bool>(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string curBranchNo = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            string currentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";
            bool isareaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? SIConverter.Parse<bool>(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;

            string range = string.Empty;
            string branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";

            List<Expression<Func<InnerItemInfo, bool>>> whereList = new List<Expression<Func<InnerItemInfo, bool>>>();

            if (_poSetSrv.UseMainSupply())
            {
                if (dicQueryParams.ContainsKey("supplyNo"))
                {
                    var data = new
                    {
                        supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"])
                    };


                    // An empty supplier number adds no supplier filter at all.
                    if (!string.IsNullOrEmpty(data.supplyNo))
                    {
                        if (isbranchLeague)
                        {

                            // In a branch league, trade type "1" uses the current branch number;
                            // any other trade type uses the branch header.
                            var datainserinfo = new
                            {
                                branchNo = trad_type == "1" ? currentBranchNo : curBranchNo,
                                data = data
                            };
                            // The item must be active (status "1") in that branch's own item list
                            // and must have a branch price row from the given supplier.
                            whereList.Add(a => (from s in this.Repository.t_bd_item_self select s).Where(b => b.branch_no == datainserinfo.branchNo && a.item_no == b.item_no && b.status == "1").Any() && (from s in this.Repository.t_pc_branch_price select s).Where(pc => pc.branch_no == datainserinfo.branchNo && pc.item_no == a.item_no && pc.supcust_no == datainserinfo.data.supplyNo).Any());

                        }
                        else
                        {

                            // Outside a branch league, only the item's main supplier is compared.
                            whereList.Add(t => t.main_supcust.Equals(data.supplyNo));
                        }
                    }
                }
            }
            range = string.Empty;
            // The stock branch is looked up by its first four characters, so the default "000001"
            // finds branch "0000". A value shorter than four characters throws here. If no branch
            // matches, the trade_type checks below match nothing.
            t_bd_branch_info cBranchCss = Queryable.FirstOrDefault<t_bd_branch_info>(Queryable.Where<t_bd_branch_info>(this.Repository.t_bd_branch_info, t => t.branch_no == branch_stock.Substring(0, 4)));

            // For example, a headquarters or area login with center in/out enabled and a stock
            // branch of trade type "2" gets range "1,2".
            if (currentBranchNo == "0000" || isareaLogin)   //判断是总部用什么 参数
            {
                if (_poSetSrv.BranchInOutByCenter())
                {
                    if (cBranchCss?.trade_type == "0")
                    {
                        range = "0,2,3";//采购入库
                    }
                    if (cBranchCss?.trade_type == "3" || cBranchCss?.trade_type == "2")
                    {
                        range = "1,2";  //分配出库
                    }

                }
                else
                {
                    range = "0,2,3";
                }
            }
            else
            {
                // Branch-league logins that are not headquarters get no range, so no direct filter
                // is added.
                if (!isbranchLeague)
                {
                    if (cBranchCss?.trade_type == "3" || cBranchCss?.trade_type == "2")
                    {
                        range = "1,2,3";
                    }
                }
            }

            if (!string.IsNullOrEmpty(range))
            {
                // The check is a substring test on the range string. For example, direct "3"
                // against "1,2" gives -1, so the item is excluded.
                whereList.Add(a => (from s in this.Repository.t_bd_item_info select s).Where(b => a.item_no == b.item_no && range.IndexOf(b.direct) > -1).Any());
            }
            // The list may be empty when neither the supplier filter nor the range filter applies.
            return whereList;
        }

    }
}
