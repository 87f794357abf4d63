/*
 * Builds the extra WHERE fragment for the purchase-return scan-detail query, with every clause
 * starting with " and" and none ending with one. Rows whose sale_flag is '2' or '3' are always
 * excluded. When main supply is enabled and a supplier number is given, rows are filtered by that
 * supplier. An item direct-type filter follows, chosen from the login context and the trade_type
 * of the branch record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Pur.Contract;

using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购退货出库单应用服务类，继承自PurchaseBusinessAppService
    /// </summary>
    public partial class ReturnGuideAppService

    {
        /// <summary>
        /// 按商品扫描条码获取商品明细数据的查询限定条件Sql语句
        /// 串或时，要在外围前面加and，后面不能加and，及要在语句前面加and，后面不加and
        ///  “  and 条码 = ... ” 或 “  and (条码 = ... or 条码 = ...)  ”
        /// </summary>
        /// <param name="dicQueryParams">查询参数字典表</param>
        /// <param name="curOperId">当前操作员标识</param>
        /// <param name="curBranchNo">当前登录人所属分店编号</param>
        /// <returns>查询限定条件Sql语句</returns>
        protected override string GetScanDetailWhereSql(Dictionary<string, dynamic> dicQueryParams, string curOperId, string curBranchNo)
        {
            string strBranchHeader, strCurrentBranchNo, supNo;
            bool bIsBranchLeague, bIsAreaLogin;

            // A missing key gives false. A present value that is not "true" or "false" makes
            // bool.Parse throw FormatException.
            bIsBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            strBranchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            strCurrentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";
            bIsAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;

            // Falls back to "000001" when no branchNo is passed. Only its first four characters
            // are used below.
            string branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";//当前登录人所属分店编号
            StringBuilder strWhere = new StringBuilder();

            strWhere.Append(" and( not rs.sale_flag in( '2', '3' ) ) ");
            if (_poSetSrv.UseMainSupply()) 
            {
                if (dicQueryParams.ContainsKey("supplyNo"))
                {
                    supNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                    if (!string.IsNullOrEmpty(supNo))
                    {
                        if (bIsBranchLeague)
                        {
                            // For a league branch, the supplier is not matched on the row itself.
                            // The item must be an active self item of the header branch, and the
                            // header branch's price list must link the item to the supplier.
                            // Single quotes are doubled so the values stay inside the SQL
                            // literals.
                            strWhere.AppendFormat(" and exists(select top 1 1 from t_bd_item_self as s where s.branch_no = '{0}' and s.item_no = rs.item_no and s.status = '1') ", strBranchHeader == null ? null : strBranchHeader.Replace("'", "''"));
                            strWhere.AppendFormat(" and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = rs.item_no and pc.supcust_no = '{1}') ", strBranchHeader == null ? null : strBranchHeader.Replace("'", "''"), supNo.Replace("'", "''"));
                        }
                        else
                        {
                            // For a non-league branch, the row's own supcust_no must equal the
                            // supplier.
                            strWhere.AppendFormat(" and rs.supcust_no = '{0}'", supNo.Replace("'", "''"));
                        }
                    }
                }
            }

            
            string branch_direct = string.Empty;
            // For example, "000001" looks up branch "0000". A branch_stock shorter than four
            // characters makes Substring throw. With no matching record, model is null, so every
            // trade_type test below is false.
            var model = Repository.t_bd_branch_info.Where(t => t.branch_no == branch_stock.Substring(0, 4)).FirstOrDefault();
            // Headquarters ("0000") or area logins get a filter in most cases. With independent
            // direct distribution on, a trade_type outside "0", "2" or "3" leaves none.
            if (strCurrentBranchNo == "0000" || bIsAreaLogin)
            {
                //是否启用总部进出独立直配
                if (_poSetSrv.BranchInOutByCenter())
                {
                    if (model?.trade_type == "0")
                    {
                        branch_direct = "0,2,3";
                    }
                    else if (model?.trade_type == "3" || model?.trade_type == "2")
                    {
                        //进出独立直配分店可退货商品类型设置 “进出总部货架商品+总部基地采购商品+总部直接采购商品”
                        branch_direct = "1,2,3";
                    }
                }
                else 
                {
                    branch_direct = "0,2,3";
                }
            }
            else 
            {
                // A store login gets a filter only when it is not a league branch and its
                // trade_type is "2" or "3".
                if (!bIsBranchLeague) 
                {
                    if (model?.trade_type == "3" || model?.trade_type == "2")
                    {
                        //进出独立直配分店可退货商品类型设置 “进出总部货架商品+总部基地采购商品+总部直接采购商品”
                        branch_direct = "1,2,3";
                    }
                }                
            }
            // An empty list means no direct-type restriction at all. The list is concatenated
            // directly into IN.
            if (!string.IsNullOrEmpty(branch_direct))
            {
                strWhere.Append(" and (select direct from t_bd_item_info where item_no = rs.item_no) in (" + branch_direct + ") ");
            }
            return strWhere.ToString();
        }
    }
}
