/*
 * Extends the base branch filter list with extra predicates over t_bd_branch_info, chosen from the
 * "type", "loginBranchNo", "branchHeader" and "withoutStoreCondition" query entries; "0000" marks
 * the head office throughout.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService
    {

        public override System.Collections.Generic.List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, System.Collections.Generic.Dictionary<string, object> queryParams)
        {
            // The base predicates stay first; this override only appends to the list.
            var expressionList = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);

            // "type" goes through a dynamic ToObject<string>() call; a missing key gives an empty
            // string, which adds no extra filters at all.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";

            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            string branchHeader = queryParams.ContainsKey("branchHeader") ? (dynamic)queryParams["branchHeader"] : "";

            //新增对总店的 判断
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? (dynamic)queryParams["loginTradeType"] : "";
            bool isWithoutStoreCondition = queryParams.ContainsKey("withoutStoreCondition") ? SIConverter.TryBool((dynamic)queryParams["withoutStoreCondition"]) : false;

            if (!string.IsNullOrEmpty(type))
            {
                #region 
                if ("0".Equals(type))
                {
                    //本店为总部，子公司        
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        // An area query for type "0" keeps branches whose class number starts with
                        // the trimmed area number, whose trade_type is not "1" and whose header is
                        // "0000".
                        expressionList.Add(e => (e.branch_clsno.StartsWith(areaNo.Trim()))
                            && e.trade_type != "1" && e.branch_header == "0000");
                    }
                    else if (loginBranchNo.Trim() != "0000" && !isWithoutStoreCondition)//本店不为总店

                    {
                        // Matches on the first four characters of branch_no, so login "0012" keeps
                        // branches such as "0012A".
                        expressionList.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    #region 
                    if (loginBranchNo != "0000")
                    {
                        if (branchHeader.Trim() != "0000")
                        {
                            // A non-head-office login with a real header sees only that header
                            // branch.
                            expressionList.Add(e => e.branch_no == branchHeader.Trim());
                        }
                        else
                        {
                            expressionList.Add(e => e.trade_type != "1");
                        }
                    }
                    else
                    {
                        expressionList.Add(e => e.trade_type != "1");
                    }

                    // Every non-"0" type excludes trade_type "3" after the rules above.
                    expressionList.Add(e => e.trade_type != "3");
                    if (OnlyShowAreaBranch)
                    {
                        // This prefix filter ignores isArea and depends only on OnlyShowAreaBranch
                        // and a non-blank area number.
                        if (!string.IsNullOrEmpty(areaNo.Trim()))
                        {
                            expressionList.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()));
                        }
                    }
                    #endregion
                }
                #endregion
            }

            return expressionList;
        }
    }
}
