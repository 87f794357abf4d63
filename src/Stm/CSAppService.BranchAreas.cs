/*
 * Turns request parameters into lists of predicate expressions and uses them to select branches or
 * branch areas. CreateBranchWhereExpression reads optional keys from queryParams, treating a
 * missing key as an empty string, and adds one predicate per filter that is present, plus fixed
 * ones for open branches and for the area or login scope. QueryBranchAreas builds branch-area
 * predicates from isArea, areaNo and queryParams, runs a paged repository query keyed on
 * branch_clsno, and maps the rows to BranchAreaDTO objects.
 */
using Quartz;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService
    {
        public virtual List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea,string areaNo, Dictionary<string, dynamic> queryParams)
        {
            var branchWhere = new List<Expression<Func<t_bd_branch_info, bool>>>();
            string tradeType = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"].ToObject<string>() : "";
            string filterTradeType = queryParams.ContainsKey("filterTradeType") ? queryParams["filterTradeType"].ToObject<string>() : "";
            string type = queryParams.ContainsKey("type") ? queryParams["type"].ToObject<string>() : "";
            //区域未封闭;
            branchWhere.Add(e=>e.IsClose!="1");
            string query = queryParams.ContainsKey("query") ? queryParams["query"].ToObject<string>() : "";
            string clsNo = queryParams.ContainsKey("clsNo") ? queryParams["clsNo"].ToObject<string>() : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"].ToObject<string>() : "";
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // The query text is matched as a substring of either the branch number or the
                // branch name.
                branchWhere.Add(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }


            //指定网点类型
            if (!string.IsNullOrEmpty(tradeType))
            {
                // Pipe-separated list: "A|B" becomes ["A","B"], and a branch passes when its
                // trade_type equals one of them.
                var tradeTypeArray = tradeType.Split('|').ToList();
                branchWhere.Add(s => tradeTypeArray.Contains(s.trade_type));
            }
            //排除网点类型
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var filterTradeTypeArray = filterTradeType.Split('|').ToList();
                // Same format as tradeType, but a matching trade_type excludes the branch.
                branchWhere.Add(s => !filterTradeTypeArray.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                branchWhere.Add(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
           
            // Area mode keeps branches whose branch_header is "0000" and whose class number starts
            // with the area number; otherwise the login branch decides the scope.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
             
                branchWhere.Add(e => e.branch_clsno.StartsWith(areaNo.Trim())&&e.branch_header=="0000");
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    // A branch belongs to the login branch when the first four characters of its
                    // number equal the login branch number. A missing loginBranchNo gives an empty
                    // string, which is not "0000", so it also lands here.
                    branchWhere.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
                else
                {
                    // Logging in as "0000" limits the result to branches whose header is "0000".
                    branchWhere.Add(e => e.branch_header == "0000");
                }
            }
            return branchWhere;
        }



        public virtual List<BranchAreaDTO> QueryBranchAreas(bool isArea, string areaNo, Dictionary<string, object> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            var branchAreaWhere = new List<Expression<Func<t_bd_branch_area, bool>>>();
            branchAreaWhere = CreateBranchAreaWhereExpression(isArea, areaNo, queryParams);
            // pageIndex and pageSize select the returned page, and total is set by this call.
            var branchAreaQuery = Repository.Query<t_bd_branch_area, string>(branchAreaWhere, e => e.branch_clsno, true, pageIndex, pageSize, out total);
           
            var selectBranchArea = Convert2BranchAreaDTO(branchAreaQuery, queryParams);
            return selectBranchArea;
        }
       
    }
}
