/*
 * Builds the list of filter expressions used to query branch records: it starts from the base
 * class's filters and appends more according to the query parameters. Absent parameters default to
 * empty strings. Type "0" limits branches by area class prefix or by the login branch number. Any
 * other non-empty type limits by branch header and trade type.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.GARRITIX;
using EVMETOR.ESHOP5.Domain;
using System.Data.Entity.Infrastructure;
using System.Data.Entity;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 订烟提服务
    /// </summary>
    public partial class DYKTAppService
    {
        #region 商铺列表查询：合并后台兼容订烟提对中心库的提配不区分网点查询
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            // Every later Add appends another condition to this list from the base class.
            List<Expression<Func<t_bd_branch_info, bool>>> lstWhereLambda = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            //类型
            string type = queryParams.ContainsKey("type") ? queryParams["type"].ToObject<string>() : "";
            //表头
            string branchHeader = queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : "";
            //登陆账号的网点
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            // An empty or absent type returns only the base filters.
            if (!string.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))
                {
                    if (isArea)
                    {
                        // An area request with a blank areaNo adds no area condition.
                        if (!string.IsNullOrEmpty(areaNo.Trim()))
                        {
                            lstWhereLambda.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.trade_type != "1" && e.branch_header == "0000");
                        }
                    }
                    else
                    {
                        if (loginBranchNo.Trim() != "0000")
                        {
                            // Matches the first four characters of branch_no, so login "0101"
                            // keeps "010123". Login "0000" skips this filter.
                            lstWhereLambda.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }

                }
                else
                {
                    if (loginBranchNo != "0000")
                    {
                        // A header other than "0000" narrows to that single branch. Header "0000"
                        // only drops trade type "1".
                        if (branchHeader != "0000")
                        {
                            lstWhereLambda.Add(e => e.branch_no == branchHeader.Trim());
                        }
                        else
                        {
                            lstWhereLambda.Add(e => e.trade_type != "1");
                        }
                    }
                    else
                    {
                        lstWhereLambda.Add(e => e.trade_type != "1");
                    }
                    // Trade type "3" is dropped in every non-"0" case, whichever branch filter
                    // came before.
                    lstWhereLambda.Add(e => e.trade_type != "3");

                    if (OnlyShowAreaBranch)
                    {
                        // The prefix filter applies only when OnlyShowAreaBranch is set and areaNo
                        // is not blank.
                        if (!string.IsNullOrEmpty(areaNo.Trim()))
                        {
                            lstWhereLambda.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()));
                        }
                    }
                }
            }
            return lstWhereLambda;
        }
        #endregion
    }
}
