/*
 * Builds an extra SQL WHERE fragment for scanning purchase detail rows, and looks up an item's
 * special price for a branch. GetScanDetailWhereSql reads optional query parameters, falling back
 * to defaults when a key is absent. It then appends clauses in a fixed order: the sale_flag
 * exclusion, a supplier restriction chosen by the supply mode _poSetSrv reports, and a filter on
 * the item's direct value. Every appended clause begins with " and", so the caller can place the
 * returned string after its own conditions. GetSpecPriceForReferenceInfo runs a parameterized
 * read-uncommitted query and stores the result on the DTO.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using System.Text;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Base;

namespace EVMETOR.ESHOP5.Application.Pur
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq.Expressions;

    /// <summary>
    /// 采购业务处理
    /// </summary>
    public partial class POAppService
    {
        protected override string GetScanDetailWhereSql(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // A missing TradeType is treated as "0", so the supplier branch below uses
            // branchHeader rather than currentBranch.
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0"; //單別(0:進貨、1:退貨)
            //判斷請貨單位是否為法人連鎖
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            //分公司
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            //當前所以為分公司
            string currentBranch = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";  //分公司時有值
            //當前登入人員是否為法人連鎖公司登入
            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false; //法人連鎖總部帳號
            // When no branchNo is passed, "000001" is used, so the branch lookup further down
            // searches for "0000".
            var o = new
            {
                branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001"
            };


            var whereSql = new StringBuilder();
            #region 增加订单状态判断
            // Rows whose sale_flag is '2' or '3' are always excluded, whatever the supply mode.
            whereSql.Append(" and( not rs.sale_flag in( '2', '3' ) ) ");
            #endregion

            #region 供应商判断
            //A. 总店难道库存
            if (_poSetSrv.UseMainSupply())
            {
                if (dicQueryParams.ContainsKey("supplyNo"))     //供应商有值
                {
                    var supplyNo = dicQueryParams["supplyNo"].TryStr();
                    if (!string.IsNullOrEmpty(supplyNo))
                    {
                        if (isBranchLeague)  //法人连锁
                        {
                            // For a return (tradeType "1") the item must be self-managed and
                            // priced at the current branch; otherwise the head branch is checked,
                            // which defaults to "0000".
                            var strTemp = (tradeType == "1") ? currentBranch : branchHeader;
                            // Single quotes are doubled before the value is placed inside a quoted
                            // SQL literal, so a value like O'B becomes O''B.
                            string safeTemp = (strTemp ?? string.Empty).Replace("'", "''");
                            string safeSupplyNo = supplyNo.Replace("'", "''");

                            // Both exists clauses must pass: the item is active in t_bd_item_self
                            // and has a t_pc_branch_price row for this supplier at the same
                            // branch.
                            whereSql.AppendFormat(" and exists(select top 1 1 from t_bd_item_self as s where s.branch_no = '{0}' and s.item_no = rs.item_no and s.status = '1') ", safeTemp);
                            whereSql.AppendFormat(" and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = rs.item_no and pc.supcust_no = '{1}') ", safeTemp, safeSupplyNo);
                        }
                        else
                        {
                            // Outside a chain-league setup, the supplier is matched directly on
                            // the detail row's supcust_no.
                            whereSql.AppendFormat(" and rs.supcust_no = '{0}'", supplyNo.Replace("'", "''"));
                        }
                    }
                }
            }
            //B. 总店全部供应 ORE 分公司指定供应商
            else if (_poSetSrv.UseMainSupplyHead() || _poSetSrv.UseMainSupplyBranch())
            {
                //[SUP-(单一/多选), PRI-(单一/多选)]
                var supsql = ValidateSupByOneMulti(dicQueryParams, curOperId, curBranchNo);
                // The supplier and price clauses come from ValidateSupByOneMulti and are appended
                // unchanged.
                whereSql.AppendFormat(supsql);
            }
            #endregion

            #region 直营否判断
            string directs = string.Empty;
            // The branch is matched on the first four characters of branch_stock, e.g. "000101"
            // looks up "0001".
            t_bd_branch_info branch = this.Repository.t_bd_branch_info.Where(t => t.branch_no == o.branch_stock.Substring(0, 4)).FirstOrDefault();
            // The head office path applies when currentBranch is "0000" or a chain headquarters
            // account is logged in.
            if (currentBranch == "0000" || isAreaLogin)
            {
                if (_poSetSrv.BranchInOutByCenter())    //请货/退货是否按照总公司的相关设置
                {
                    // With the center setting on, trade_type "0" allows direct values 0, 2 and 3,
                    // trade_type "3" allows 1, 2 and 3, and any other trade type or a missing
                    // branch leaves directs empty.
                    if (branch?.trade_type == "0")
                    {
                        directs = "0,2,3";
                    }
                    if (branch?.trade_type == "3")//总仓
                    {
                        directs = "1,2,3";
                    }
                }
                else
                {
                    //总公司的采购需求
                    directs = "0,2,3";
                }
            }
            else
            {
                // A non-league branch whose trade_type is "3" is limited to direct values 1 and 2.
                if (!isBranchLeague && branch?.trade_type == "3")
                {
                    //分公司的采购需求
                    //直接采购1,委托2
                    directs = "1,2";
                }
            }

            // An empty directs string adds no direct filter at all.
            if (!string.IsNullOrEmpty(directs))
            {
                whereSql.Append(" and (select direct from t_bd_item_info where item_no = rs.item_no) in ("+directs+") ");
            }
            #endregion

            // The result may be only the sale_flag clause if no other condition applied.
            return whereSql.ToString();
        }

        /// <summary>
        /// 获取品项在机构的特价，写入引用数据.
        /// </summary>
        /// <param name="obj">引用数据</param>
        /// <param name="branchNo">机构编码</param>
        /// <param name="itemNo">品项编码</param>
        /// <param name="queryParams">查询参数</param>
        public override void GetSpecPriceForReferenceInfo(ReferenceInfoDTO obj, string branchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            try
            {
                // The item code is sent as VarChar(20) and the branch code as VarChar(8).
                SqlParameter[] parameters = new SqlParameter[]{new SqlParameter("@item_no",SqlDbType.VarChar,20)
                 ,new SqlParameter("@branch_no",SqlDbType.VarChar,8)};
                parameters[0].Value = itemNo;
                // Only the first four characters of branchNo are passed, e.g. "000101" becomes
                // "0001".
                parameters[1].Value = branchNo.Substring(0, 4);
                var list = this.Repository.QueryReadUncommitted<decimal>("select dbo.fn_get_spec_price(@item_no,@branch_no)", parameters);
                // If the query returns no rows, the special price is set to 0.
                obj.spec_saleprice = list.Count > 0 ? list[0] : 0;
            }
            catch (Exception e)
            {
                throw e;
            }

         }
    }
}
