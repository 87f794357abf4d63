/*
 * description:DCM模块的应用层实现类
 */

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Quartz;
using Quartz.Impl;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// DCM模块的应用层实现类
    /// </summary>
    public partial class APAppService
    {
        /// <summary>
        /// 创建用于查询门店信息的查询条件
        /// </summary>
        /// <param name="isArea">是否按区域查询的标志位</param>
        /// <param name="areaNo">区域编号[即树节点的Id]</param>
        /// <param name="queryParams">查询参数</param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // Starts from the base class's condition list and only appends to it. No base
            // condition is removed or replaced, and without a "type" key the list comes back
            // unchanged.
            var reVal = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // "type" is read through a dynamic ToObject<string>() call, so its stored value must
            // expose that method. The other three keys are cast to string directly, and any
            // missing key becomes the empty string.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string loginBranchNo = (dynamic)(queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "");
            string branchHeader = (dynamic)(queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : "");
            string loginTradeType = (dynamic)(queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "");
            if (!string.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))
                {
                    // In area mode with a non-blank node, such as areaNo " A01 ", this matches
                    // branch_clsno exactly "A01", excludes trade_type "1" and keeps only
                    // branch_header "0000". areaNo must be non-null because Trim() is called on
                    // it.
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        reVal.Add(e => e.branch_clsno == areaNo.Trim() && e.trade_type != "1" && e.branch_header == "0000");
                    }
                    else
                    {
                        // Otherwise a login branch such as "0012" restricts results to branches
                        // whose branch_no starts with "0012". Login "0000" adds no condition here.
                        if (loginBranchNo.Trim() != "0000")
                        {
                            reVal.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }
                }
                else
                {
                    // Any non-empty type other than "0" takes this path. The chain-store setting
                    // is fetched from the settings service on every call.
                    var chainStore = _apSetSrv.TransferInChainStores();
                    //自营店不展示会员店
                    if (loginTradeType == "8" && !chainStore) {
                        reVal.Add(e => e.trade_type == "3");
                    }

                    // The test compares the untrimmed value while the filter uses the trimmed one.
                    // A missing key gives "", which differs from "0000", so only branches whose
                    // branch_header equals "" match.
                    if (branchHeader != "0000")
                    {
                        reVal.Add(e => e.branch_header == branchHeader.Trim());
                    }
                    else
                    {
                        reVal.Add(e => e.trade_type != "1" && e.branch_header == "0000");
                    }

                    // This is a prefix match, so areaNo "A01" also admits nodes such as "A0102". A
                    // blank areaNo adds nothing.
                    if (OnlyShowAreaBranch)
                    {
                        if (!string.IsNullOrEmpty(areaNo.Trim()))
                        {
                            reVal.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()));
                        }
                    }
                }
            }
            return reVal;
        }

        /// <summary>
        /// Applies the same type-driven rules as CreateBranchByIdWhereExpression, but on top of the
        /// base CreateBranchWhereExpression list. The two bodies are identical, so a change made to
        /// only one leaves them behaving differently.
        /// </summary>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var reVal = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string loginBranchNo = (dynamic)(queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "");
            string branchHeader = (dynamic)(queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : "");
            string loginTradeType = (dynamic)(queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "");
            // An empty or missing type returns the base list untouched.
            if (!string.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))
                {
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        reVal.Add(e => e.branch_clsno == areaNo.Trim() && e.trade_type != "1" && e.branch_header == "0000");
                    }
                    else
                    {
                        if (loginBranchNo.Trim() != "0000")
                        {
                            reVal.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }
                }
                else
                {
                    // With loginTradeType "8" and the chain-store setting false, only trade_type
                    // "3" branches remain, and the header condition below is added as well.
                    var chainStore = _apSetSrv.TransferInChainStores();
                    //自营店不展示会员店
                    if (loginTradeType == "8" && !chainStore)
                    {
                        reVal.Add(e => e.trade_type == "3");
                    }

                    if (branchHeader != "0000")
                    {
                        reVal.Add(e => e.branch_header == branchHeader.Trim());
                    }
                    else
                    {
                        reVal.Add(e => e.trade_type != "1" && e.branch_header == "0000");
                    }

                    // OnlyShowAreaBranch is checked on every call, so the prefix filter follows
                    // its current value.
                    if (OnlyShowAreaBranch)
                    {
                        if (!string.IsNullOrEmpty(areaNo.Trim()))
                        {
                            reVal.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()));
                        }
                    }
                }
            }
            return reVal;
        }
    }
}
