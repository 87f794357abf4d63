/*
 * Builds a list of LINQ filters over InnerItemInfo from a query-parameter dictionary, for the
 * caller to apply to item queries. Each parameter falls back to a default when its key is absent.
 * A sale-flag filter is always added. A supplier price filter is added only when
 * _poSetSrv.UseMainSupply() is true and a non-empty supplyNo is given. A filter on the item's
 * direct value is added when the branch and login rules produce a non-empty range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ZOAppService






    {
        #region 重载基类

        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            string strTradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0"; //当前自采/总部配货单据
            // bool.Parse throws a FormatException if the stored text is not true or false,
            // ignoring case.
            bool IsBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false; //联营订单
            string BranchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000"; //总部下属门店的配货与要货都使用总部的客户与供应商
            string CurrentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : ""; //区域登录时当前选择的门店类型
            bool IsAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false; //区域登录
            // Only the first four characters are used as the branch key below, so the default
            // "000001" gives "0000".
            string branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";
            string range;

            //公共查询条件：查询有效的商品信息
            List<Expression<Func<InnerItemInfo, bool>>> exprList = new List<Expression<Func<InnerItemInfo, bool>>>();
            // Items whose sale_flag is "2" or "3" are excluded in every case.
            exprList.Add(t => t.sale_flag != "2" && t.sale_flag != "3");

            if (_poSetSrv.UseMainSupply())
            {
                // 配置了物流配送并且单月要货 则只适用总部的供应商
                // 当前单据为单月要货
                if (dicQueryParams.ContainsKey("supplyNo"))
                {
                    var supplyNo = new
                    {
                        supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"])
                    };
                    if (!string.IsNullOrEmpty(supplyNo.supplyNo))
                    {

                        if (IsBranchLeague)
                        {
                            // Trade type "1" uses the current branch; any other trade type uses
                            // the header branch.
                            var branchNo = new { //总部门店为当前门店，区域登录门店为当前门店（未登录门店可能取机构编号为5开头的门店）
                                branchNo = strTradeType == "1" ? CurrentBranchNo : BranchHeader
                            };
                            // The item must be active (status "1") in t_bd_item_self for that
                            // branch and have a price row for that branch and the given supplier.
                            exprList.Add(t => Repository.t_bd_item_self.Any(a => a.branch_no == branchNo.branchNo && t.item_no == a.item_no && a.status == "1")
                            && Repository.t_pc_branch_price.Any(pc => pc.branch_no == branchNo.branchNo && pc.item_no == t.item_no && pc.supcust_no == supplyNo.supplyNo));
                        }
                        else
                        {
                            // Non-league orders only need a price row for the four-character
                            // branch key, from any supplier.
                            exprList.Add(t => Repository.t_pc_branch_price.Any(pc =>
                                                    pc.branch_no == branch_stock.Substring(0, 4) && pc.item_no == t.item_no)
                                                );
                        }
                    }
                }
            }
            // An empty range means no direct filter is added.
            range = string.Empty;
            //公共查询条件：查询的商品信息是否属于当前门店的商品
            t_bd_branch_info isTypeMdInfo = Repository.t_bd_branch_info.Where(t => t.branch_no == branch_stock.Substring(0, 4)).FirstOrDefault();
            // Covers headquarters login ("0000") and area login.
            if (CurrentBranchNo == "0000" || IsAreaLogin)
            {
                if (_poSetSrv.BranchInOutByCenter())
                {
                    // If no branch row was found, the null-conditional yields null, neither check
                    // matches, and range stays empty.
                    if (isTypeMdInfo?.trade_type == "0") // 总部门店只能配货给门店登录
                    {
                        range = "0,2,3";
                    }
                    if (isTypeMdInfo?.trade_type == "3") //门店自采门店只能配货给配送中心
                    {
                        range = "1,2,3";
                    }
                }
                else
                {
                    // Without center-based in/out, headquarters and area logins always get
                    // "0,2,3".
                    range = "0,2,3";
                }

            }
            else
            {
                // A branch login that is not a league order and whose branch has trade_type "3" is
                // limited to direct values "1,2".
                if (!IsBranchLeague && isTypeMdInfo?.trade_type == "3") //门店登录只能为自采类型
                {
                    range = "1,2";
                }
            }
            if (!string.IsNullOrEmpty(range))
            {
                // Matching is a substring test: with range "0,2,3", direct "2" is found at index 2
                // and kept, while "1" returns -1 and is excluded.
                exprList.Add(a => Repository.t_bd_item_info.Any(b => a.item_no == b.item_no && range.IndexOf(b.direct) > -1));
            }
            return exprList;
        }
        #endregion
    }
}
