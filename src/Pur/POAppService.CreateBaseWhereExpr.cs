/*
 * Builds the base filter predicates over InnerItemInfo from a dictionary of query parameters,
 * using defaults for any missing key. Every list starts with a filter that drops items whose
 * sale_flag is 2 or 3. A supplier filter is added only when the _poSetSrv main-supply setting is
 * on and supplyNo is non-empty. A direct filter is added when a range string is chosen from the
 * login, league flag and branch trade type. The predicates are expression trees over Repository
 * tables that capture local values, and they are returned without being run here.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.BLL.Shop.Model;
using EVMETOR.ISHOP4.BLL.Shop.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService
    {
        /// <summary>
        /// Returns one to three predicates: the stop-sale filter, at most one supplier filter and
        /// at most one direct-range filter.
        /// </summary>
        private List<Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
         
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? EVMETOR.ESHOP5.Common.SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // bool.Parse throws FormatException unless the text is true or false in any case, so a
            // present key with any other value stops the whole build.
            bool bIsBranch = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(EVMETOR.ESHOP5.Common.SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string strBranchHeader = dicQueryParams.ContainsKey("BranchHeader") ? EVMETOR.ESHOP5.Common.SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            string currentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? EVMETOR.ESHOP5.Common.SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";
            var bIsAuthDcenter = false;
            if (dicQueryParams.ContainsKey("IsAreaLogin"))
                bIsAuthDcenter = bool.Parse(EVMETOR.ESHOP5.Common.SIConverter.TryStr(dicQueryParams["IsAreaLogin"],"false"));
            // With the default 000001, the branch lookups below use its first four characters,
            // 0000.
            var branch = new {
                branch_stock = dicQueryParams.ContainsKey("branchNo") ? (string)EVMETOR.ESHOP5.Common.SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001"
            };

          //商品基本条件
            var dicBase = new List<Expression<Func<InnerItemInfo, bool>>>();
             //停销停订
             dicBase.Add(t => t.sale_flag != "2" && t.sale_flag != "3");

                        //渠道条件
            if (_poSetSrv.UseMainSupply())
            {
                if (dicQueryParams.ContainsKey("supplyNo"))
                {
                    var SConverter = new {
                        supplyNo = (string)EVMETOR.ESHOP5.Common.SIConverter.TryStr(dicQueryParams["supplyNo"])
                    }; 
                        // An empty supplier adds no supplier condition, the same as a missing key.
                        if (!string.IsNullOrEmpty(SConverter.supplyNo))
                        {
                            if (bIsBranch)
                            {

                                // With tradeType 1 the current branch is used, for example 0102.
                                // Any other value uses the header branch, which is 0000 by
                                // default.
                                var tempBranchNo = new{
                                    branchNo= tradeType=="1"?currentBranchNo:strBranchHeader
                                };
                     
                            // An item passes only if this branch has a self-item row for it with
                            // status 1 and a price row linking it to the chosen supplier.
                            dicBase.Add(a => Queryable.Where(this.Repository.t_bd_item_self, s => (s.branch_no == tempBranchNo.branchNo && a.item_no == s.item_no) && s.status == "1")
                         .Any()
                         &&
                     Queryable.Where(this.Repository.t_pc_branch_price, pc => (pc.branch_no == tempBranchNo.branchNo && pc.item_no == a.item_no && pc.supcust_no == SConverter.supplyNo)).Any());
                            }

                            else
                            {
                                //供应商关联档案
                                dicBase.Add(t => Queryable.Where(this.Repository.t_pc_branch_price, (q) => q.branch_no == branch.branch_stock.Substring(0,4) && q.item_no == t.item_no && q.supcust_no == SConverter.supplyNo).Any());
                            }

                        }
                        
                }
               
            }

                                      //业务范围
            var range = string.Empty;

             // Keyed on the first four characters of branch_stock, so branchNo must be at least
             // four characters long. The default "000001" gives "0000". With no matching row,
             // the trade_type checks below match nothing.
             var tradeInfo = Repository.t_bd_branch_info.Where(t => t.branch_no == branch.branch_stock.Substring(0, 4)).FirstOrDefault();

            //总部公司
            if (currentBranchNo == "0000" || bIsAuthDcenter)
            { 
                if (_poSetSrv.BranchInOutByCenter())
                {
                    // When tradeInfo is null or has another trade type, neither check matches and
                    // range stays empty, so no direct filter is added.
                    if (tradeInfo?.trade_type == "0")
                    {
                        range = "0,2,3";
                    }

                    if (tradeInfo?.trade_type == "3")
                    {
                        range = "1,2,3";
                    }
                }
                else
                {
                    // Without centre in/out handling, the headquarters range does not depend on
                    // the branch trade type.
                    range = "0,2,3";
                }
            }
            else
            {
                // Non-headquarters logins get a range only outside branch league with trade type
                // 3. Every other case adds no direct filter.
                if (!bIsBranch && tradeInfo?.trade_type == "3")
                {
                    range = "1,2";
                }
            }

            if (!string.IsNullOrEmpty(range))
            {
                // The match is a substring test. A direct of 2 is found in 0,2,3 and passes, while
                // a direct of 1 is not found and fails.
                dicBase.Add(a => Queryable.Where(  Repository.t_bd_item_info, s => a.item_no == s.item_no && range.IndexOf(s.direct) > -1).Any());
            }
            return dicBase;
        }
    }
}
