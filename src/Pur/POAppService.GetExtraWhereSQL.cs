/*
 * Builds an extra SQL condition string to append to a purchase-order item query, starting from
 * fixed stock and sale-flag filters. It reads defaults for trade type, branch and operator from
 * the query parameters, then adds a supplier filter that depends on UseMainSupply and the league
 * flag. It stores the operator and branch in _curOperId and _curBranchNo before looking up the
 * operator's branch record, because that lookup filters on _curOperId. A final filter on ii.direct
 * depends on the logged-in branch. Every string value placed inside quotes goes through
 * EscapeSqlLiteral first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data;
using System.Data.Entity;

using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur {
    public partial class POAppService




 {

        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams) {

            // Keeps rows whose sale_flag is null or is neither '2' nor '3', and whose item_stock
            // or combine_sta is '1'.
            string extraWhereStr = " and (bp.sale_flag is null or (bp.sale_flag <> '2' and bp.sale_flag <> '3')) " +
                                   " and  (ii.item_stock = '1' or ii.combine_sta = '1') ";
            string trade_type = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // bool.Parse throws unless the text is "true" or "false" in any letter case.
            bool branchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string branch_header = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            string branch_no = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";



            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;



            // The default "000001" matters later, where Substring(0, 4) turns it into "0000". A
            // value shorter than four characters would throw there.
            string branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";
            // These fields must be set before the operator lookup below, which filters on
            // _curOperId.
            _curOperId = dicQueryParams.ContainsKey("OperId") ? SIConverter.TryStr(dicQueryParams["OperId"]) : "";
            _curBranchNo = branch_no;

            if (dicQueryParams.ContainsKey("supplyNo")) {
                string supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                if (!string.IsNullOrEmpty(supplyNo)) {
                    if (_poSetSrv.UseMainSupply()) {
                        if (branchLeague) {
                            // Trade type "1" filters on the current branch's own number. Any other
                            // trade type filters on its header branch.
                            string brNoTmp = trade_type == "1" ? branch_no : branch_header;
                            // Both EXISTS checks use the same branch. An item must be an active
                            // self item there and must also have a branch price from the given
                            // supplier.
                            extraWhereStr += string.Format(" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = ii.item_no and pc.supcust_no = '{1}') )", EscapeSqlLiteral(brNoTmp), EscapeSqlLiteral(supplyNo));
                        }
                        else {
                            extraWhereStr += " and (sup.supcust_no = '" + EscapeSqlLiteral(supplyNo) + "')";
                        }
                    } else {
                        if (branchLeague) {
                            string brNoTmp = trade_type == "1" ? branch_no : branch_header;
                            extraWhereStr += string.Format(" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') )", EscapeSqlLiteral(brNoTmp));
                        }
                    }
                }
            }
            // The join is not run until FirstOrDefault. When several rows match, only the first is
            // used.
            var operItemObjs = from op in Repository.t_sys_operator
                               join br in Repository.t_bd_branch_info
                               on op.branch_no equals br.branch_no
                               select new {
                                   op,
                                   br
                               };
            var operItem = operItemObjs.Where(p => p.op.oper_id == _curOperId);
            var blogasd = operItem.Select(p => new {
                branch_header = p.br.branch_header,
                trade_type = p.br.trade_type
            }).FirstOrDefault();
            if (blogasd != null) {
                // For example, trade_type "0" with header "0001" enters this branch, while header
                // "0000" enters it only if trade_type is "1".
                if ((blogasd.trade_type == "1") || (blogasd.branch_header != "0000" && blogasd.branch_header != "")) {

                    isJiaMengPurchase = true;

                    string branchNoTmp = blogasd.trade_type == "1" ? _curBranchNo : blogasd.branch_header;

                    extraWhereStr += " and ii.item_no in (select item_no from t_bd_item_self bis where bis.branch_no = '" + EscapeSqlLiteral(branchNoTmp) + "' and bis.status = 1)";
                    var isMain = _poSetSrv.UseMainSupply();
                    if (isMain) {
                        // When supplyNo is missing, the empty string is compared, so only price
                        // rows with an empty supcust_no qualify.
                        var supplyNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";
                        extraWhereStr += " and ii.item_no in (select item_no from t_pc_branch_price pbp where pbp.branch_no = '" + EscapeSqlLiteral(branchNoTmp) + "' and supcust_no = '" + EscapeSqlLiteral(supplyNo) + "')";
                    }
                }


            }

            string directType = string.Empty;
            var currentBranch = Repository.t_bd_branch_info.Where(t => t.branch_no == branch_stock.Substring(0, 4)).FirstOrDefault();
            // For head branch "0000" or an area login with BranchInOutByCenter on, trade types "0"
            // and "3" choose different sets. Any other trade type leaves directType empty.
            if (_curBranchNo == "0000" || isAreaLogin) {
                if (_poSetSrv.BranchInOutByCenter()) {
                    if (currentBranch != null && currentBranch.trade_type == "0") {
                        directType = "0,2,3";
                    }
                    if (currentBranch != null && currentBranch.trade_type == "3") {
                        directType = "1,2,3";
                    }
                }
                else {
                    directType = "0,2,3";
                }
            }
            else {
                // For other branches, only a non-league branch with trade type "3" is limited, to
                // "1,2".
                if (!branchLeague && currentBranch != null && currentBranch.trade_type == "3") {
                    directType = "1,2";
                }
            }

            // An empty directType adds no direct filter at all.
            if (!string.IsNullOrEmpty(directType)) {
                extraWhereStr += " and ii.direct in (" + directType + ") ";
            }

            return extraWhereStr;
        }

        /// <summary>
        /// Doubles each single quote, so a'b becomes a''b inside a quoted literal. Null comes back
        /// as null, and concatenation or Format then inserts nothing.
        /// </summary>
        private static string EscapeSqlLiteral(string value) {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
