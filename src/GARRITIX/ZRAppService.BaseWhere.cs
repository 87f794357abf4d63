/*
 * Builds the list of filter expressions over InnerItemInfo from a query-parameter dictionary, with
 * defaults for missing keys. A supplier filter is added only when the main-supply setting is on
 * and a non-empty supplyNo is given. A separate filter limits items by their direct value, using a
 * range chosen from the login type, the centre-dispatch setting and the warehouse branch's
 * trade_type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZRAppService
    {
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            string TradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";           //交易类型
            // bool.Parse throws unless the text reads as true or false.
            bool IsBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;//总店及分支行
            string BranchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";           //当前机构类别     当前机构类别    0000总部  2区域公司
            string CurrentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";   //当前机构号
            bool IsAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;//当前登录是否是区域公司;
            string branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";//要出库的仓库机构
            var wheres = new List<Expression<Func<InnerItemInfo, bool>>>();
            //供应商及配送机构
            if (this._poSetSrv.UseMainSupply())
            {
                if (dicQueryParams.ContainsKey("supplyNo"))
                {
                    string supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                    if (!string.IsNullOrEmpty(supplyNo))
                    {
                        //存在调拨之类的交易存在
                        if (IsBranchLeague)
                        {
                            // TradeType "1" filters on the current branch; any other value uses
                            // BranchHeader, which is "0000" when absent.
                            string branchNo = TradeType == "1" ? CurrentBranchNo : BranchHeader;
                            // An item passes only if it has a self record in that branch with
                            // status "1" and a branch price row there for the given supplier.
                            wheres.Add(a => Repository.t_bd_item_self.Select(s => s).Where(b => b.branch_no == branchNo && a.item_no == b.item_no && b.status == "1").Any() &&
                            Repository.t_pc_branch_price.Select(pc => pc).Where(b => b.branch_no == branchNo && b.item_no == a.item_no && b.supcust_no == supplyNo).Any());
                        }
                        else
                        {
                            wheres.Add(t => t.main_supcust.Equals(supplyNo));
                        }
                    }
                }
            }

            string range = string.Empty;

            // The branch is looked up by the first four characters of branchNo, so the default
            // "000001" finds "0000"; Substring throws if branchNo is shorter. If nothing is found,
            // branch is null and no trade_type test matches.
            var branch = Repository.t_bd_branch_info.Where(t => t.branch_no == branch_stock.Substring(0, 4)).FirstOrDefault();
            // Head office ("0000") or an area-company login gets a range chosen by trade_type.
            if (CurrentBranchNo == "0000" || IsAreaLogin)
            {
                if (this._poSetSrv.BranchInOutByCenter())
                {
                    //只有地市可以见交易类型
                    //总部：查看所有库存， 查看所有配送商品，可以对所有机构进行调拨出入库、调价、销售。
                    //是地市：营业网点：调拨入、调拨出、销售 、直供商品--真供商品
                    //是营业网点/连锁门店：查看本机构   允许  调拨出入库、销售  直供商品
                    if (branch?.trade_type == "0")//地市
                    {
                        range = "0,2,3";
                    }
                    if (branch?.trade_type == "3" || branch?.trade_type == "2")
                    {
                        range = "1,2";
                    }
                }
                else
                {
                    range = "0,2,3";
                }
            }
            else
            {
                // Other logins get a range only outside branch-league mode, for trade_type "2" or
                // "3".
                if (!IsBranchLeague && (branch?.trade_type == "3" || branch?.trade_type == "2"))
                {
                    range = "1,2,3";
                }
            }

            // An empty range adds no direct filter.
            if (!string.IsNullOrEmpty(range))
            {
                // Membership is tested by the position of direct inside the comma-separated range
                // text, e.g. "2" is found in "0,2,3".
                wheres.Add(a => Repository.t_bd_item_info.Select(s => s).Where(b => a.item_no == b.item_no
             && range.IndexOf(b.direct) > -1).Any());
            }
            // The list may be empty when neither filter applies.
            return wheres;
        }
    }
}
