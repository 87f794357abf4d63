/*
 * Builds the branch filter list by starting from the base class's predicates on t_bd_branch_info
 * and appending more, chosen from the request's query parameters. Type "0" limits by area
 * classification prefix or by the login branch's four-character prefix. Other types either keep
 * only "0000"-prefixed branches or exclude trade types "1" and "3", with an optional area limit.
 */
using System;
using System.Collections.Generic;
using System.Web;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService


    {
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // Every later step only appends to this list and never removes a base condition.
            var result = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);

            // The type value must support ToObject<string>(), while the other keys are cast
            // dynamically to string.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";//请求类型
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";//格式为0000X,开头为总门店
            string branchHeader = queryParams.ContainsKey("branchHeader") ? (dynamic)queryParams["branchHeader"] : "";//格式为0000
            string tradeType = queryParams.ContainsKey("loginTradeType") ? (dynamic)queryParams["loginTradeType"] : "";// 门店经营模式 1店，2仓，3店加仓
            // A missing key counts as false, so the login-branch filter for type "0" still
            // applies.
            bool withoutStoreCondition = queryParams.ContainsKey("withoutStoreCondition") ? SIConverter.TryBool((dynamic)queryParams["withoutStoreCondition"]) : false;

            // A missing or empty type leaves only the base conditions.
            if (!string.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))
                {
                    // With a non-blank area, keep branches in that area whose header is "0000" and
                    // whose trade type is not "1".
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        result.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.trade_type != "1" && e.branch_header == "0000");
                    }
                    else
                    {
                        // Compares the first four characters of branch_no with the trimmed login
                        // number; a "0000" login or withoutStoreCondition skips this filter.
                        if (loginBranchNo.Trim() != "0000" && !withoutStoreCondition)
                            result.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    // Types "3" and "1" narrow to head-office branches only when the global trade
                    // type is "8" and DYOnlyHead() returns true.
                    if ((type.Equals("3") || type.Equals("1")) && EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.TradeType == "8" && _dySetSrv.DYOnlyHead())
                    {//老板改变回单拒单门店权限
                        result.Add(e => e.branch_no.StartsWith("0000"));
                    }
                    else
                    {
                        if (loginBranchNo != "0000")
                        {
                            // A header other than "0000" pins the result to that exact branch
                            // number.
                            if (branchHeader.Trim() != "0000")
                            {
                                result.Add(e => e.branch_no == branchHeader.Trim()); // 门店后台
                            }
                            else
                            {
                                result.Add(e => e.trade_type != "1"); // 门店后台
                            }
                        }
                        else
                        {
                            result.Add(e => e.trade_type != "1");
                        }
                        //回单拒单门店权限
                        result.Add(e => e.trade_type != "3");//除去仓库
                        // The area limit also keeps any "0000"-prefixed branch, and a blank area
                        // adds no condition.
                        if (this.OnlyShowAreaBranch)
                        {
                            if (!string.IsNullOrEmpty(areaNo.Trim()))
                            {
                                result.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) || e.branch_no.StartsWith("0000"));
                            }
                        }
                    }
                }
            }


            return result;
        }
    }
}
