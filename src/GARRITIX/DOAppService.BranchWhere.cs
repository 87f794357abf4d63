/*
 * Builds the predicates that limit which branches can be picked as the other side of a
 * distribution document, on top of the filters the base class builds. The request's "type"
 * parameter selects the branch: type "0" (distribution out) and every other non-empty type follow
 * separate rules, and an empty or absent type returns the base filters unchanged. Inside each
 * branch, area login and store login are handled apart. The flags GarritixInOut, AreaGarritixInOut
 * and OnlyShowAreaBranch, and two settings read from _doSetSrv, choose which predicates are added.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        #region 过滤门店信息
        /// <summary>
        /// 过滤门店信息
        /// </summary>
        /// <returns></returns>
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            var filters = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            // Missing keys default to empty strings, so a request without "type" skips every rule
            // below.
            string type = queryParams.ContainsKey("type") ? queryParams["type"].ToObject<string>() : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";//登录门店
            string branchHeader = queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : "";
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "";
            if (!string.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))//统配出库：过滤门店范围=只是地区统配 和 门店统配
                {
                    // The area branch is taken only when isArea is set and the area code is
                    // non-blank after trimming; otherwise the request is treated as a store login.
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))//地区登录
                    {
                        if (AreaGarritixInOut)
                        {
                            // Only the first four characters of the branch number are compared, so
                            // a login of " 0102 " trims to "0102" and matches "010201" and "0102".
                            filters.Add(c => c.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {
                            // This query is not run here; it is embedded in the predicate below.
                            // It excludes a branch when its four-character prefix equals the
                            // number of any open branch that has trade type "1" or a header other
                            // than "0000". If "0102" has trade type "1", then "010205" is dropped.
                            var filterBranchNos = this.Repository.t_bd_branch_info.Where(c => ((c.trade_type == "1" || c.branch_header != "0000") && c.IsClose != "1")).Select(c => c.branch_no);
                            filters.Add(e => filterBranchNos.Contains(e.branch_no.Substring(0, 4)) == false);
                            // Keeps only branches whose class number begins with the trimmed area
                            // code.
                            filters.Add(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                        }
                    }
                    else//门店登录
                    {
                        // This is checked before the "0000" case, so a trade type "1" login with
                        // GarritixInOut on gets this filter even when its number is "0000".
                        if (GarritixInOut && loginTradeType.Equals("1"))
                        {
                            filters.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                        }
                        else if ((loginBranchNo.Trim() != "0000") || (GarritixInOut == false))
                        {
                            filters.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {
                            // Reached only when the login branch is "0000" and GarritixInOut is on.
                            filters.Add(e => e.branch_header == "0000");
                        }
                    }

                }
                else
                {
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))//地区登录
                    {
                        filters.Add(e => e.branch_header == "0000");//验货方(门店)
                    }
                    else
                    {
                        if (loginBranchNo.Trim() != "0000" || GarritixInOut == false)//门店登录
                        {
                            // When this predicate is skipped, the login branch stays selectable,
                            // and the predicate added at 90 lists it explicitly.
                            if (loginTradeType != "1" || GarritixInOut == false)
                            {
                              
                                // The login branch is kept selectable only for trade type "1" with
                                // GarritixInOut on, which the filter below then allows explicitly.
                                filters.Add(e => e.branch_no != loginBranchNo.Trim());
                            }
                            // This setting is read on every call, and only trade type "8" logins
                            // use it.
                            var TransferInChainStores=_doSetSrv.TransferInChainStores();//允许连锁转入它牌
                            if (loginTradeType == "8" && TransferInChainStores==false)//当连锁调入其他连锁时
                            {
                                filters.Add(e => e.trade_type != "8");
                            }
                            if (loginTradeType == "1")//非统配
                            {
                                if (GarritixInOut)
                                {
                                    // Unlike the earlier predicates, these compare the untrimmed
                                    // login branch number.
                                    filters.Add(e => e.branch_header == loginBranchNo || e.branch_no == loginBranchNo || e.trade_type == "0" || e.trade_type == "2");//验货方(门店)
                                }
                                else
                                {
                                    filters.Add(e => e.branch_header == loginBranchNo || e.trade_type == "0" || e.trade_type == "2");//验货方(门店)
                                }

                            }
                            else
                            {
                                // If "branchHeader" is absent it defaults to "", which differs
                                // from "0000", so this case applies and matches branches whose
                                // header or number is the empty string.
                                if (branchHeader != "0000")
                                {
                                    filters.Add(e => e.branch_header == branchHeader || e.branch_no == branchHeader);
                                }
                                //如果是直流门店出库，这只能选直流门店
                                else if (loginTradeType == "2")
                                {
                                    filters.Add(e => e.branch_header == "0000");
                                }
                                else if (loginBranchNo.Trim() != "0000")//如果是普通门店只能选择配送中心
                                {
                                    // A store other than "0000" with no sub-header may pick only
                                    // top-level branches that are not trade type "1".
                                    filters.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                                }
                                else
                                {
                                    filters.Add(e => e.branch_header == "0000");
                                }
                            }
                        }
                        else
                        {
                            // Reached only when the login branch is "0000" and GarritixInOut is on.
                            filters.Add(e => e.branch_header == "0000");
                        }
                    }

                    // Applies to area and store logins alike, whenever an area code is given.
                    if (OnlyShowAreaBranch)//门店是否只能选择所属地区的配送中心:地区匹配
                    {
                        if (!string.IsNullOrEmpty(areaNo.Trim()))
                        {
                            filters.Add(e => (e.branch_clsno.StartsWith(areaNo.Trim())));
                        }
                    }
                    // This checks the global trade type rather than the request's loginTradeType,
                    // and it further limits results to branches numbered from "0000".
                    if (GlobalContext.Gvar.TradeType == "8" && _doSetSrv.DOOnlyHead())
                    {
                        filters.Add(e => e.branch_no.StartsWith("0000"));

                    }
                }
            }
            // For an empty type this is the base list, untouched.
            return filters;
        }
        #endregion
    }
}
