/*
 * Adds branch limits to the filter lists that the base service builds for two branch lookups, one
 * by id and one general, using the same logic in both. Each override starts from the base list of
 * where-expressions on t_bd_branch_info and adds at most one predicate, and only when the "type"
 * query parameter is "0". An area number given with isArea takes precedence over the login-branch
 * limit.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class MDAppService
    {

        /// <summary>
        /// Returns the base by-id filters plus no more than one added predicate.
        /// </summary>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var result = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);

            // "type" is read through dynamic, so at runtime the stored value must provide
            // ToObject<string>(); a missing key gives "" and nothing is added.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // A missing loginBranchNo becomes "", and a stored value that is not a string fails
            // this cast.
            var loginBranchNo = (string)(queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "");

            if (!string.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))
                {
                    // areaNo is trimmed before the test, so an area of "  " falls through to the
                    // login-branch limit; areaNo must be non-null whenever isArea is true.
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        result.Add(e => e.branch_clsno == areaNo.Trim());
                    }
                    else
                    {
                        // Login branch "0000" with GarritixInOut set adds no branch limit, so every
                        // branch stays selectable. Otherwise only branches whose first four
                        // characters equal the login branch remain, e.g. login "0012" keeps "0012"
                        // and "001205".
                        if (loginBranchNo.Trim() != "0000"
                            || !GarritixInOut
                            )
                        {
                            // Both sides are trimmed, so a login branch of " 0012 " filters the
                            // same as "0012".
                            result.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same rules as the by-id override, applied to the base general branch filters.
        /// </summary>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var result = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);

            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            var loginBranchNo = (string)(queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "");

            if (!string.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))
                {
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        result.Add(e => e.branch_clsno == areaNo.Trim());
                    }
                    else
                    {
                        if (loginBranchNo.Trim() != "0000"
                            || !GarritixInOut
                            )
                        {
                            result.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }
                }
            }

            // The base filters stay first in the list, and any added predicate comes after them.
            return result;
        }
    }
}
