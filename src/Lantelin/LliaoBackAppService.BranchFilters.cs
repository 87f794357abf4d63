/*
 * Overrides two base query builders to narrow store and area lookups. CreateBranchWhereExpression
 * keeps the base filters and adds at most one predicate, chosen by area mode, login branch and
 * trade type. Convert2BranchAreaDTO can limit areas to one parent and then turns them into
 * id/name/pid DTOs. Both methods read optional keys from queryParams, and a missing key counts as
 * an empty string.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 滞销退回申请单应用服务实现
    /// </summary>
    public partial class LliaoBackAppService
    {
        /// <summary>
        /// 创建门店查询的筛选条件
        /// </summary>
        /// <param name="isArea">是否查询区域下门店</param>
        /// <param name="areaNo">区域号</param>
        /// <param name="queryParams">筛选参数</param>
        /// <returns>门店查询的筛选条件</returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            var whereExpr = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            // If the key is absent, loginBranchNo is empty. That is not "0000", so the prefix
            // filter below compares against an empty string.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";
            // Area mode needs a non-blank area number. Otherwise the login-based rules below
            // apply.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))//区域
            {
                // An area code of " 01 " matches branch class "0102".
                whereExpr.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && (e.branch_header == "0000") && e.trade_type != "1");//过滤门店

            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    // Trade type "1" adds no predicate, so only the base filters apply.
                    if (tradeType == "1")
                    {
                    }
                    else
                    {
                        // Login branch "1001" keeps branch "100105", because its first four
                        // characters match.
                        whereExpr.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());//不是直营et，过滤掉非门店(过滤掉非直营门店)
                    }
                }
                else//ET登录看不到ET门店
                {
                    whereExpr.Add(e => (e.branch_header == "0000") && e.trade_type != "1");//过滤掉非门店
                }
            }
            return whereExpr;
        }


        /// <summary>
        /// 区域转换成DTO
        /// </summary>
        /// <param name="query">原始查询</param>
        /// <param name="queryParams">筛选参数</param>
        /// <returns>区域DTO</returns>
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, dynamic> queryParams)
        {
            var list = query;
            string pid = queryParams.ContainsKey("pid") ? queryParams["pid"].ToObject<string>() : "";
            if (!string.IsNullOrEmpty(pid))
            {
                list = list.Where(p => p.branch_cls_parent == pid);
            }
            // Duplicate area rows are removed before projection.
            list = list.Distinct();

            // The name is the bracketed trimmed code followed by the area name, for example
            // "[01]East".
            var tmp = list.Select(c => new BranchAreaDTO()
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,//返回的字段名 
                pid = c.branch_cls_parent.Trim()
            });

            return tmp.ToList();
        }





    }
}
