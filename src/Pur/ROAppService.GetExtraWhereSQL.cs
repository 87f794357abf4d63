/*
 * Builds an extra SQL filter fragment for a purchase item query from the query parameter
 * dictionary, system settings and an operator-to-branch lookup. Each section appends a clause
 * starting with " and" to one string that is returned at the end. It refers to the aliases bp, ii
 * and sup, which the calling query must define. As side effects it sets _curOperId, _curBranchNo
 * and sometimes isJiaMengPurchase for other members of the class. Text values are embedded by
 * doubling single quotes through EscapeSqlValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entity = EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using System.Web.Security;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {
        /// <summary>
        /// Returns either an empty string or one or more concatenated clauses, so the caller can
        /// append the result to an existing WHERE.
        /// </summary>
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0"; //买方交易方式
            // A missing key gives false, but text that is not a boolean makes bool.Parse throw a
            // FormatException.
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false; //买方总店模式
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"], "0000") : "0000"; //买方总店号
            string realCurBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : ""; //买方门店号
            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false; // 	区域报货
            // The first four characters of branch_stock choose the branch read in the goods-class
            // section; if branchNo is absent, the default "000001" is used.
            var tmp = new
            {
                branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"], "000001") : "000001"
            };

            // These fields are assigned before the operator lookup, which filters on _curOperId
            // and reads _curBranchNo.
            _curOperId = dicQueryParams.ContainsKey("OperId") ? SIConverter.TryStr(dicQueryParams["OperId"]) : "";
            _curBranchNo = realCurBranchNo;

            // 查询条件
            string baseWhere = String.Empty;

            /*委配店只显示正常商品,不显示停购商品(商品状态sale_flag为停购，则不显示）*/
            bool isFilterOutItem = _sysSrv.GetSystemValByVarId("ro_filter_out_item", "0", true).Equals("1");
            if (isFilterOutItem)
            {
                // A null sale_flag is kept explicitly because "<> '2'" alone is unknown for null
                // and would drop those rows.
                baseWhere = " and ( bp.sale_flag is null or (bp.sale_flag <> '2') ) ";
            }

            #region 供应商过滤
            if (dicQueryParams.ContainsKey("supplyNo"))
            {
                string supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                if (!String.IsNullOrEmpty(supplyNo))
                {
                    if (_poSetSrv.UseMainSupply())
                    {
                        if (isBranchLeague)
                        {
                            // For example, tradeType "0" with BranchHeader "0001" filters on
                            // branch "0001", while tradeType "1" uses the buyer's own branch.
                            string _whereBranchNo = (tradeType == "1" ? realCurBranchNo : branchHeader);
                            // Both EXISTS tests must hold: the item is active in that branch's own
                            // item list and has a branch price row from the given supplier.
                            baseWhere += string.Format(" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = ii.item_no and pc.supcust_no = '{1}') )", EscapeSqlValue(_whereBranchNo), EscapeSqlValue(supplyNo));
                        }
                        else
                        {
                            // Without branch league mode, the supplier restriction applies to the
                            // sup alias directly.
                            baseWhere += " and (sup.supcust_no = '" + EscapeSqlValue(supplyNo) + "')";
                        }
                    }
                    else
                    {
                        if (isBranchLeague)
                        {
                            string _whereBranchNo = (tradeType == "1" ? realCurBranchNo : branchHeader);
                            baseWhere += String.Format(" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') )", EscapeSqlValue(_whereBranchNo), EscapeSqlValue(supplyNo));
                        }
                    }
                }
            }
            #endregion

            #region 加盟配送委配买方门店
            // Takes the first branch joined to the current operator by branch_no; if there is no
            // match, this whole section is skipped.
            var operAndBranch = Repository.t_sys_operator.Join(Repository.t_bd_branch_info,
                      op => op.branch_no,
                      br => br.branch_no,
                      (op, br) => new
                      {
                          op = op,
                          br = br
                      })
                        .Where(n => n.op.oper_id == _curOperId)
                        .Select(n => new
                        {
                            branch_header = n.br.branch_header,
                            trade_type = n.br.trade_type
                        })
                        .FirstOrDefault();

            if (operAndBranch != null)
            {
                if (operAndBranch.trade_type == "1" || (operAndBranch.branch_header != "0000" && operAndBranch.branch_header != ""))
                {
                    // 加盟配送买方门店处理同配送中心
                    isJiaMengPurchase = true;
                    // isJiaMengPurchase stays true for later use because this method never resets
                    // it.
                    string _whereBranchNo = (operAndBranch.trade_type == "1" ? _curBranchNo : operAndBranch.branch_header);
                    baseWhere += " and ii.item_no in (select item_no from t_bd_item_self bis where bis.branch_no = '" + EscapeSqlValue(_whereBranchNo) + "' and bis.status = 1)";
                    if (_poSetSrv.UseMainSupply())
                    {
                        // An absent supplyNo becomes "", and these clauses are added on top of any
                        // supplier clauses from the section above.
                        string _supplyNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";
                        baseWhere += " and ii.item_no in (select item_no from t_pc_branch_price pbp where pbp.branch_no = '" + EscapeSqlValue(_whereBranchNo) + "' and supcust_no = '" + EscapeSqlValue(_supplyNo) + "')";
                    }
                }
            }
            #endregion

            #region 限制货类
            string limitDirects = String.Empty;
            // Substring(0, 4) needs branch_stock to have at least four characters; the default
            // "000001" looks up branch "0000".
            var cur_br = this.Repository.t_bd_branch_info.Where(t => t.branch_no == tmp.branch_stock.Substring(0, 4)).FirstOrDefault();
            if (realCurBranchNo == "0000" || isAreaLogin)
            {
                // For example, with BranchInOutByCenter true and cur_br.trade_type "2",
                // limitDirects becomes "1,2"; any other trade type leaves it empty.
                if (_poSetSrv.BranchInOutByCenter())
                {
                    //买方为配送中心
                    if (cur_br != null && cur_br.trade_type == "0")
                    {
                        limitDirects = "0,2,3";
                    }
                    if (cur_br != null && (cur_br.trade_type == "3" || cur_br.trade_type == "2"))
                    {
                        limitDirects = "1,2";
                    }
                }
                else
                {
                    //买方为配送中心
                    limitDirects = "0,2,3";
                }
            }
            else
            {
                // Other buyers are restricted only outside branch league mode and only when the
                // stock branch's trade_type is "2" or "3".
                if (!isBranchLeague && cur_br != null && (cur_br.trade_type == "3" || cur_br.trade_type == "2"))
                {
                    limitDirects = "1,2,3";
                }
            }
            if (!string.IsNullOrEmpty(limitDirects))
            {
                // limitDirects only ever holds one of the literal lists set above, so it is
                // concatenated as it is.
                baseWhere += " and ii.direct in (" + limitDirects + ") ";
            }
            #endregion

            return baseWhere;
        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value stays inside its SQL literal; for example,
            // a'b becomes a''b. A null value returns null, which the concatenation and
            // string.Format calls render as empty.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
