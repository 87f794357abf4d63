/*
 * Adds predicates on t_bd_branch_info to the list returned by the base
 * CreateBranchWhereExpression, picking them from the query parameters type, loginBranchNo,
 * branchHeader and loginTradeType. A missing or empty type returns the base list unchanged. Type
 * "0" and any other non-empty type take separate paths. In each, an area request with a non-blank
 * areaNo filters by branch_clsno prefix; otherwise the login branch and trade type decide.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class YDAppService
    {
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> whereList = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            // type must support ToObject<string>() at run time through dynamic; the other keys are
            // turned into strings by concatenation, so a null value becomes "".
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] + "" : "";
            string branchHeader = queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] + "" : "";
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] + "" : "";
            if (!string.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))
                {
                    // Short-circuit evaluation means areaNo is trimmed only when isArea is true.
                    if (isArea && !String.IsNullOrEmpty(areaNo.Trim()))
                    {
                        whereList.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.trade_type != "1" && e.branch_header == "0000");
                    }
                    else
                    {
                        // A "0000" login adds nothing here; any other login keeps branches whose
                        // first four branch_no characters equal it, e.g. "1001" keeps "100105".
                        if (loginBranchNo.Trim() != "0000")
                        {
                            whereList.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }
                }
                else
                {
                    if (isArea && !String.IsNullOrEmpty(areaNo.Trim()))
                    {
                        // The same prefix test as StartsWith, done by Substring over the trimmed
                        // length; areaNo "03" compares two characters.
                        whereList.Add(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                        whereList.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                    }
                    else
                    {
                        // Every non-area case for a non-"0" type drops branches sharing the
                        // login's four-character prefix.
                        whereList.Add(e => e.branch_no.Substring(0, 4) != loginBranchNo.Trim());
                        // Only a "0000" login with GarritixInOut set skips these rules and falls to the
                        // plain "0000" header filter.
                        if (loginBranchNo.Trim() != "0000" || !this.GarritixInOut)
                        {
                            if (loginTradeType != "1")
                            {
                                if (branchHeader != "0000")
                                {
                                    // Keeps branches under that header and the header branch
                                    // itself.
                                    whereList.Add(e => e.branch_header == branchHeader || e.branch_no == branchHeader);
                                }
                                else
                                {
                                    if (loginTradeType == "2")
                                    {
                                        whereList.Add(e => e.branch_header == "0000");
                                    }
                                    else
                                    {
                                        whereList.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                                    }
                                }
                            }
                            else
                            {
                                // A trade type "1" login sees its own child branches plus every
                                // branch of trade type "0" or "2"; loginBranchNo is compared
                                // untrimmed here.
                                whereList.Add(e => e.branch_header == loginBranchNo
                                    || e.trade_type == "0" || e.trade_type == "2");
                            }
                        }
                        else
                        {
                            whereList.Add(e => e.branch_header == "0000");
                        }
                    }
                }

            }
            return whereList;
        }
    }
}
