/*
 * Adds branch filters to the base list, chosen by the "type", "branchHeader" and "loginBranchNo"
 * query parameters. At most one arm of the type check adds predicates. An empty or missing "type"
 * returns the base list unchanged.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var whereExpressionList = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // Missing keys become empty strings, and an empty branchHeader or loginBranchNo never
            // equals "0000".
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string branchHeader= queryParams.ContainsKey("branchHeader") ? (dynamic)queryParams["branchHeader"] : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";

            if (!string.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))
                {
                    // Type "0" with an area keeps head branches (header "0000") whose class number
                    // starts with the area code, leaving out trade type "1".
                    if (isArea&&!string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        whereExpressionList.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.trade_type!="1" && e.branch_header=="0000");
                    }
                    else
                    {
                        // A login branch of "0000" adds no filter. Any other keeps branch numbers
                        // whose first four characters match it, so login "0012" keeps "001205".
                        if (loginBranchNo.Trim() != "0000")
                        {
                            whereExpressionList.Add(e => e.branch_no.Substring(0,4) == loginBranchNo.Trim());
                        }
                    }
                }
                else if ((type.Equals("3") || type.Equals("1")) && (GlobalContext.Gvar.TradeType == "8" && _dySetSrv.DYOnlyHead()))
                {
                    // Types "1" and "3" take this arm only when trade type is "8" and DYOnlyHead
                    // is true. Otherwise they fall to the general arm.
                    whereExpressionList.Add(e => e.branch_no.StartsWith("0000"));
                }
                else
                {

                    if (loginBranchNo != "0000")
                    {
                        // A non-head login with a specific header narrows to that single branch.
                        if (branchHeader != "0000")
                        {
                            whereExpressionList.Add(e => e.branch_no == branchHeader.Trim());
                        }
                        else
                        {
                            whereExpressionList.Add(e => e.trade_type != "1");
                        }
                    }
                    else
                    {
                        whereExpressionList.Add(e => e.trade_type != "1");
                    }

                    whereExpressionList.Add(e => e.trade_type != "3");

                    // The area prefix applies only when OnlyShowAreaBranch is set and the trimmed
                    // area code is non-empty.
                    if (OnlyShowAreaBranch)
                    {
                        if (!string.IsNullOrEmpty(areaNo.Trim()))
                        {
                            whereExpressionList.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()));
                        }
                    }

                }

            }

            return whereExpressionList;
            
        }




    }
}
