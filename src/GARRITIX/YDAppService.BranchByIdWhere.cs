/*
 * Builds the list of filter expressions used to select branch records by extending the base
 * class's list according to the "type", "branchHeader" and "loginBranchNo" query parameters. Type
 * "0" restricts by area prefix or by the login branch's four-character prefix. Any other non-empty
 * type restricts by branch header or excludes trade_type "1", always excludes trade_type "3", and
 * can add an area filter.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class YDAppService
    {
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // Every step below only appends to the base predicates.
            var whereLambda = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // A missing key falls back to an empty string; "type" is converted through a dynamic
            // ToObject<string>() call.
            string moduleType = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string branchHeader = queryParams.ContainsKey("branchHeader") ? (dynamic)queryParams["branchHeader"] : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";

            // When no type is given, only the base predicates are returned.
            if (!string.IsNullOrEmpty(moduleType))
            {
                if ("0".Equals(moduleType))
                {
                    if ((isArea && !string.IsNullOrEmpty(areaNo.Trim())))
                    {
                        // For example, areaNo " 01 " keeps branches whose branch_clsno starts with
                        // "01", whose trade_type is not "1" and whose header is "0000".
                        whereLambda.Add(e => ((e.branch_clsno.StartsWith(areaNo.Trim())) && e.trade_type != "1" && e.branch_header == "0000"));
                    }
                    else
                    {
                        // A login branch of "0000" adds no branch filter here.
                        if (loginBranchNo.Trim() != "0000")
                        {
                            //loginBranchNo的值作为查询 门店 和 门店类型的值
                            whereLambda.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }
                }
                else
                {
                    if (loginBranchNo != "0000")
                    {
                        // A header other than "0000" narrows the result to the one branch numbered
                        // with the trimmed header.
                        if (branchHeader != "0000")
                        {
                            whereLambda.Add(e => e.branch_no == branchHeader.Trim());
                        }
                        else
                        {
                            whereLambda.Add(e => e.trade_type != "1");
                        }
                    }
                    else
                    {
                        whereLambda.Add(e => e.trade_type != "1");
                    }

                    // This exclusion applies to every non-"0" type, whichever branch above ran.
                    whereLambda.Add(e => e.trade_type != "3");
                    if (OnlyShowAreaBranch)
                    {
                        if (!string.IsNullOrEmpty(areaNo.Trim()))
                        {
                            whereLambda.Add(e => (e.branch_clsno.StartsWith(areaNo.Trim())));
                        }
                    }
                }
            }
            return whereLambda;
        }
    }
}
