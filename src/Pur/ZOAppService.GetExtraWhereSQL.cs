/*
 * Builds the extra SQL filter text appended to an item query's WHERE clause for a purchase screen.
 * It reads the query parameters, stores the operator and current branch in instance fields, then
 * adds conditions in three stages: supplier, the operator's own branch, and item direct type.
 * Values from parameters or lookups are quote-escaped before being put into SQL literals. The
 * result always begins with " and", so it can follow an existing condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Linq.Expressions;


namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ZOAppService
    {
        /// <summary>
        /// Returns only condition text, never a full statement; every appended piece also starts
        /// with " and" so the pieces join in any combination.
        /// </summary>
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            var having = " and (bp.sale_flag is null or (bp.sale_flag <> '2' and bp.sale_flag <> '3')) and  (ii.item_stock = '1' or ii.combine_sta = '1') ";  //界面参数的sql

            string ChoiceType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // A missing key gives false; a present value must parse as "true" or "false" (any
            // case), otherwise bool.Parse throws FormatException.
            bool IsBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false; //是否加盟加盟商
            string _curBranchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000"; //分支机构抬头
            string _curBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : ""; //当前登录机构编码
            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;  //是否片区登录
            // The default "000001" later feeds Substring(0, 4), giving branch code "0001".
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";  //订货机构编号

            var branch_stock = branchNo;
            // Sets the instance fields _curOperId and _curBranchNo, so other members of this class
            // see this call's operator and branch after it runs.
            _curOperId = dicQueryParams.ContainsKey("OperId") ? SIConverter.TryStr(dicQueryParams["OperId"]) : "";  //当前操作员编码

            this._curBranchNo = _curBranchNo;

            //供应商编码
            if (dicQueryParams.ContainsKey("supplyNo"))
            {
                var supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                if (!String.IsNullOrEmpty(supplyNo))
                {
                    if (_poSetSrv.UseMainSupply())
                    {
                        if (IsBranchLeague)
                        {
                            //找商品中心供应商（配送关系表 加盟商）
                            string tmpBranchNo = ChoiceType == "1" ? _curBranchNo : _curBranchHeader;
                            // Both EXISTS checks must pass: the item is active (status '1') in
                            // that branch's item_self table, and that branch has a price row tying
                            // the item to the chosen supplier.
                            having += string.Format(" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = ii.item_no and pc.supcust_no = '{1}') )", EscapeSqlLiteral(tmpBranchNo), EscapeSqlLiteral(supplyNo));
                        }
                        else
                        {
                            //商品主供应商
                            having += " and (sup.supcust_no = '" + EscapeSqlLiteral(supplyNo) + "')";
                        }
                    }
                    else
                    {
                        // Without main-supplier mode, only franchise branches get a filter, and it
                        // checks item_self only; other branches get no supplier condition.
                        if (IsBranchLeague)
                        {
                            //找商品中心供应商（配送关系表 加盟商）
                            string tmpBranchNo = ChoiceType == "1" ? _curBranchNo : _curBranchHeader;
                            having += string.Format(" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') )", EscapeSqlLiteral(tmpBranchNo));
                        }
                    }
                }
            }

            #region 加盟商经营商品 修改
            var q = from op in this.Repository.t_sys_operator
                    join br in this.Repository.t_bd_branch_info
                    on op.branch_no equals br.branch_no
                    select new
                    {
                        op,
                        br
                    };

            // Joins the operator to its branch and takes the first match; if the operator id
            // matches no row, the whole franchise block is skipped.
            var list = q.Where((t) => t.op.oper_id == _curOperId).Select((t) => new { t.br.branch_header, t.br.trade_type }).FirstOrDefault();
            if (list != null)
            {
                // Trade type "1", or a header that is neither "0000" nor empty, counts as
                // franchise; for example header "0012" qualifies even when trade type is "0".
                if (list.trade_type == "1" || (list.branch_header != "0000" && list.branch_header != ""))
                {
                    isJiaMengPurchase = true;

                    var branch = list.trade_type == "1" ? _curBranchNo : list.branch_header;

                    having += " and ii.item_no in (select item_no from t_bd_item_self bis where bis.branch_no = '" + EscapeSqlLiteral(branch) + "' and bis.status = 1)";
                    bool isUseMainSupply = _poSetSrv.UseMainSupply();

                    if (isUseMainSupply)
                    {
                        // A missing supplyNo gives "", so the clause then matches only price rows
                        // whose supcust_no is empty.
                        var supplyNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";
                        having += " and ii.item_no in (select item_no from t_pc_branch_price pbp where pbp.branch_no = '" + EscapeSqlLiteral(branch) + "' and supcust_no = '" + EscapeSqlLiteral(supplyNo) + "')";
                    }
                }
            }
            string direct = string.Empty;
            #region 查询参数配置
            // Uses the first four characters of the ordering branch; for "000123" that is "0001".
            // A branchNo shorter than four characters makes Substring throw.
            var branchInfo = from t in Repository.t_bd_branch_info
                             where t.branch_no == branch_stock.Substring(0, 4)
                             select t;
            var branchInOut = branchInfo.FirstOrDefault();
            // Head office ("0000") or area login restricts by the ordering branch's trade type;
            // with BranchInOutByCenter off it always allows 0, 2 and 3.
            if (_curBranchNo == "0000" || isAreaLogin)
            {
                if (_poSetSrv.BranchInOutByCenter())
                {
                    if (branchInOut.trade_type == "0")
                    {
                        direct = "0,2,3";
                    }
                    // A trade type other than "0" or "3" leaves direct empty, so no direct filter
                    // is added.
                    if (branchInOut.trade_type == "3")
                    {
                        direct = "1,2,3";
                    }
                }
                else
                {
                    direct = "0,2,3";
                }
            }
            else
            {
                if (!IsBranchLeague)
                {
                    if (branchInOut.trade_type == "3")
                    {
                        direct = "1,2";
                    }
                }
            }
            #endregion
            if (!string.IsNullOrEmpty(direct))
            {
                // The direct list is built from fixed numeric text, so it is inserted unquoted.
                having += " and ii.direct in (" + direct + ") ";
            }
            #endregion
            return having;
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null passes through unchanged.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
