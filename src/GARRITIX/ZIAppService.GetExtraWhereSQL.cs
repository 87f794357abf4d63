/*
 * Builds an extra SQL condition from a dictionary of query parameters, as a chain of " and ..."
 * clauses that narrow the item list for purchasing. It starts from a fixed sale-flag and stock
 * filter. It then adds supplier and item-business conditions based on the _poSetSrv settings and
 * the franchise flag, and next conditions from the operator's own branch, read through Repository.
 * Last comes a limit on item direct values chosen by branch trade type. Quoted parameter values
 * pass through EscapeSqlValue, and the method writes _curOperId, _curBranchNo and possibly
 * isJiaMengPurchase as shared instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService
    {
        #region 获取额外SQL条件 GetExtraWhereSQL
        /// <summary>
        /// 获取额外SQL条件
        /// </summary>
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            var tradeType = !dicQueryParams.ContainsKey("TradeType") ? "0" : dicQueryParams["TradeType"].TryStr();
            // bool.Parse throws FormatException when the value's text is neither true nor false,
            // so callers must send a boolean-like value.
            var IsBranchLeague = !dicQueryParams.ContainsKey("IsBranchLeague") ? false : bool.Parse(dicQueryParams["IsBranchLeague"].TryStr("false"));
            var BranchHeader = !dicQueryParams.ContainsKey("BranchHeader") ? "0000" : dicQueryParams["BranchHeader"].TryStr();
            var CurrentBranchNo = !dicQueryParams.ContainsKey("CurrentBranchNo") ? "" : dicQueryParams["CurrentBranchNo"].TryStr();
            var IsAreaLogin = !dicQueryParams.ContainsKey("IsAreaLogin") ? false : bool.Parse(dicQueryParams["IsAreaLogin"].TryStr("false"));
            // The default "000001" matters below, where only its first four characters are used to
            // find the branch; a branchNo shorter than four characters makes Substring throw.
            string branch_stock = !dicQueryParams.ContainsKey("branchNo") ? "000001" : dicQueryParams["branchNo"].TryStr();
            // These fields hold state past this call; _curBranchNo is read again in the operator
            // check below.
            _curOperId = dicQueryParams.ContainsKey("OperId") ? dicQueryParams["OperId"].TryStr() : "";
            _curBranchNo = CurrentBranchNo;
            //C.8.13.1 提示单、工地单，可采购停售商品
            string sSql = " and (bp.sale_flag is null or (bp.sale_flag <> '2' and bp.sale_flag <> '3')) and  (ii.item_stock = '1' or ii.combine_sta = '1') ";
            // Supplier filters apply only when supplyNo is present and non-empty; otherwise only
            // the base filter and the later clauses remain.
            if (dicQueryParams.ContainsKey("supplyNo"))
            {
                var supplyNo = dicQueryParams["supplyNo"].TryStr();
                if (!string.IsNullOrEmpty(supplyNo))
                {
                    if (_poSetSrv.UseMainSupply())
                    {
                        if (IsBranchLeague)
                        {
                            var stocBranchNo = "";
                            // Trade type "1" checks the current branch's own items, any other type
                            // checks the head branch; e.g. tradeType "0" with no BranchHeader
                            // gives "0000".
                            stocBranchNo = tradeType == "1" ? CurrentBranchNo : BranchHeader;
                            //有商品经营
                            sSql += string.Format(" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = ii.item_no and pc.supcust_no = '{1}') )", EscapeSqlValue(stocBranchNo), EscapeSqlValue(supplyNo));
                        }
                        else
                        {
                            // Without the franchise flag, the supplier is matched directly on the
                            // sup alias of the outer query.
                            sSql += " and (sup.supcust_no = '" + EscapeSqlValue(supplyNo) + "')";
                        }
                    }
                    else
                    {
                        if (IsBranchLeague)
                        {
                            var stocBranchNo = "";
                            stocBranchNo = tradeType == "1" ? CurrentBranchNo : BranchHeader;
                            //有商品经营
                            sSql += string.Format(" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') )", EscapeSqlValue(stocBranchNo), EscapeSqlValue(supplyNo));
                        }
                    }
                }
            }
            // Every clause is joined with "and", so the operator-based conditions below narrow
            // whatever the supplier step already added.
            var joinlist = from op in Repository.t_sys_operator
                           join br in Repository.t_bd_branch_info on op.branch_no equals br.branch_no
                           select new { op, br };
            //获取操作员属于加盟店还是加盟商操作
            var dgBranch = joinlist.Where(s => s.op.oper_id == _curOperId).Select(s => new { branch_header = s.br.branch_header, trade_type = s.br.trade_type }).FirstOrDefault();
            //源码中说明为加盟商
            if (dgBranch != null)
            {
                // An operator counts as franchise when the branch trade type is "1" or it has a
                // real head branch; e.g. trade_type "0" with branch_header "0001" qualifies, while
                // "0000" or "" does not.
                if (dgBranch.trade_type == "1" || (dgBranch.branch_header != "0000" && dgBranch.branch_header != ""))
                {
                    //加盟商操作
                    isJiaMengPurchase = true;
                    var stocBranchNo = dgBranch.trade_type == "1" ? _curBranchNo : dgBranch.branch_header;
                    //有商品经营
                    sSql += " and ii.item_no in (select item_no from t_bd_item_self bis where bis.branch_no = '" + EscapeSqlValue(stocBranchNo) + "' and bis.status = 1)";
                    //使用总部供应商
                    var useMainSupply = _poSetSrv.UseMainSupply();
                    if (useMainSupply)
                    {
                        // When supplyNo is absent or empty the supplier filter is dropped and items of
                        // every supplier are kept.
                        var supplyNo = !dicQueryParams.ContainsKey("supplyNo") ? "" : Convert.ToString(dicQueryParams["supplyNo"]);
                        sSql += " and ii.item_no in (select item_no from t_pc_branch_price pbp where pbp.branch_no = '" + EscapeSqlValue(stocBranchNo) + "'" + (string.IsNullOrEmpty(supplyNo) ? "" : " and supcust_no = '" + EscapeSqlValue(supplyNo) + "'") + ")";
                    }
                }
            }
            // An empty value means no limit on ii.direct is added.
            var oper_direct = string.Empty;
            //根据机构获取配置参数交易类型
            var branch = Repository.t_bd_branch_info.Where(t => t.branch_no == branch_stock.Substring(0, 4)).FirstOrDefault();
            // Head office ("0000") and area logins pick direct values by the stock branch's trade
            // type; trade types other than "0" or "3" leave the list empty under the by-center
            // setting.
            if (CurrentBranchNo == "0000" || IsAreaLogin)//如果是总部
            {
                //如果使用加盟店库存配置判断可配送地
                if (_poSetSrv.BranchInOutByCenter())
                {
                    //买断
                    if (branch?.trade_type == "0")
                    {
                        oper_direct = "0,2,3";
                    }
                    //代销
                    else if (branch?.trade_type == "3")
                    {
                        oper_direct = "1,2,3";
                    }
                }
                else
                {
                    oper_direct = "0,2,3";
                }
            }
            else
            {
                //如果登录的机构为代销机构，则只能采购代销商品
                if (!IsBranchLeague && (branch?.trade_type == "3" || branch?.trade_type == "2"))
                {
                    oper_direct = "1,2,3";
                }
            }
            if (!string.IsNullOrEmpty(oper_direct))
            {
                // oper_direct only ever holds the fixed lists set above, so it is inserted without
                // quoting.
                sSql += " and ii.direct in (" + oper_direct + ") ";
            }

            // The result starts with " and ", so the caller appends it after an existing WHERE
            // condition.
            return sSql;
        }
        #endregion

        private static string EscapeSqlValue(string value)
        {
            // Doubling each single quote keeps the value inside its quoted SQL literal, e.g.
            // O'Neil becomes O''Neil; null is returned as null and concatenates as empty text.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
