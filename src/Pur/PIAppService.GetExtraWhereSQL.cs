/*
 * Builds the extra SQL WHERE fragment for purchase item queries from the query parameter
 * dictionary, starting with a filter for sellable stock or combined items. It then adds supplier,
 * franchise and direct-mode clauses in turn, each beginning with " and" so they append to the
 * outer query's conditions on the aliases ii, bp and sup. Along the way it stores the operator id
 * and branch in the _curOperId and _curBranchNo fields. It also sets isJiaMengPurchase when the
 * operator's branch counts as a franchise. Text values are quote-doubled by EscapeSqlValue before
 * being spliced in.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
     public partial class PIAppService





    {
        /// <summary>
        /// 得到一些全局的查询条件
        /// </summary>
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // The stored value must read as a boolean; bool.Parse throws a FormatException on any
            // other text.
            bool IsBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            //加盟商拿总店的头档查询条件
            string branchHeaderStr = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            string currentBranchNoStr = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";  //  当前登陆人的组织编码
            bool IsAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false; //  当前是否为区域登陆
            //库存
            string branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";
            // Set before the operator lookup below, which filters on _curOperId and may use
            // _curBranchNo as the franchise branch.
            _curOperId = dicQueryParams.ContainsKey("OperId") ? SIConverter.TryStr(dicQueryParams["OperId"]) : "";
            _curBranchNo = currentBranchNoStr;
            string whereSql = " and (bp.sale_flag is null or (bp.sale_flag <> '2' and bp.sale_flag <> '3')) and  (ii.item_stock = '1' or ii.combine_sta = '1') ";  //过滤掉停售的商品,只取库存管理或组合商品
            //按供应商过滤
            if (dicQueryParams.ContainsKey("supplyNo"))
            {
                string curSupplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                if (!string.IsNullOrEmpty(curSupplyNo))
                {
                    if (_poSetSrv.UseMainSupply())
                    {
                        if (IsBranchLeague)
                        {
                            // With TradeType "1" and CurrentBranchNo "0102" the branch is "0102";
                            // otherwise BranchHeader is used, "0000" when absent.
                            var supplyBranch = tradeType == "1" ? currentBranchNoStr : branchHeaderStr;
                            whereSql += string.Format(" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1')" +
                               " and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = ii.item_no and pc.supcust_no = '{1}') )", EscapeSqlValue(supplyBranch), EscapeSqlValue(curSupplyNo));
                        }
                        else
                        {
                            // Without franchise, the outer query's supplier alias must match the
                            // requested supplier exactly.
                            whereSql += " and (sup.supcust_no = '" + EscapeSqlValue(curSupplyNo) + "')";
                        }
                    }
                    else
                    {
                        if (IsBranchLeague)
                        {
                                var supplyBranch = tradeType == "1" ? currentBranchNoStr : branchHeaderStr;
                                // Only the item_self check is emitted here; the format has no {1},
                                // so the supplier number has no effect in this path.
                                whereSql += string.Format(" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1')" +
                                    " )", EscapeSqlValue(supplyBranch), EscapeSqlValue(curSupplyNo));
                        }
                    }
                }

            }
            //如果是加盟商,走总部的资料权限
            var branchInfoQuery = from op in Repository.t_sys_operator
                                  join br in Repository.t_bd_branch_info on op.branch_no equals br.branch_no
                                  where op.oper_id == _curOperId
                                  select new
                                  {
                                      branch_header = br.branch_header,
                                      trade_type = br.trade_type
                                  };
            // Null when the operator id matches no operator/branch row, and then no franchise
            // filter is added.
            var firstBranchObj = branchInfoQuery.FirstOrDefault();
            if (firstBranchObj != null)
            {
                // Franchise test: trade_type "1", or a header other than "0000" and "", e.g.
                // header "0100" qualifies.
                if (firstBranchObj.trade_type == "1" || (firstBranchObj.branch_header != "0000" && firstBranchObj.branch_header != ""))
                {
                    // Set to true here and never cleared in this method.
                    isJiaMengPurchase = true;

                    var useBranch = firstBranchObj.trade_type == "1" ? _curBranchNo : firstBranchObj.branch_header;
                    //加盟商对商品进行过滤,只能选择配置的商品
                    whereSql += " and ii.item_no in (select item_no from t_bd_item_self bis where bis.branch_no = '" + EscapeSqlValue(useBranch) + "' and bis.status = 1)";

                    var isMainSupply = _poSetSrv.UseMainSupply();
                    if (isMainSupply)
                    {
                        // Read with Convert.ToString rather than SIConverter; when supplyNo is
                        // missing the clause compares supcust_no with ''.
                        string supcustNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";
                        whereSql += " and ii.item_no in (select item_no from t_pc_branch_price pbp where pbp.branch_no = '" + EscapeSqlValue(useBranch) + "' and supcust_no = '" + EscapeSqlValue(supcustNo) + "')";
                    }
                }
            }
            //按组织机构类型过滤经营方式
            var dircetSQL = string.Empty;
            // Keeps the first four characters as the branch to look up, e.g. "00010203" gives
            // "0001" and the default "000001" gives "0000"; values of four characters or fewer are
            // used as they are.
            var stockBranchPrefix = branch_stock != null && branch_stock.Length > 4 ? branch_stock.Substring(0, 4) : branch_stock;
            var branchQuery = Repository.t_bd_branch_info.Where(t => t.branch_no == stockBranchPrefix).FirstOrDefault();
            // Head office ("0000") or an area login gets the center rules; any other login uses
            // the branch check below.
            if (currentBranchNoStr == "0000" || IsAreaLogin)
            {
                if (this._poSetSrv.BranchInOutByCenter())
                {
                    // Center-routed in/out: stock branch trade_type "0" maps to direct modes 0,2,3
                    // and trade_type "3" to 1,2,3; other types leave the list empty.
                    if (branchQuery != null && branchQuery.trade_type == "0")
                    {
                        dircetSQL = "0,2,3";
                    }
                    if (branchQuery != null && branchQuery.trade_type == "3")
                    {
                        dircetSQL = "1,2,3";
                    }
                }
                else
                {
                    dircetSQL = "0,2,3";
                }
            }
            else
            {
                //查看当前登陆人的组织机构类型
                if (!IsBranchLeague)
                {
                    // For a non-franchise login, stock branch types "2" and "3" restrict items to
                    // direct modes 1,2,3.
                    if (branchQuery != null && (branchQuery.trade_type == "3" || branchQuery.trade_type == "2"))
                    {
                        dircetSQL = "1,2,3";
                    }
                }
            }
            // An empty list means no direct-mode restriction is appended.
            if (!string.IsNullOrEmpty(dircetSQL))
            {
                whereSql += " and ii.direct in (" + dircetSQL + ") ";
            }
            return whereSql;
        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value stays inside its quoted literal, e.g. "a'b"
            // becomes "a''b"; null is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
