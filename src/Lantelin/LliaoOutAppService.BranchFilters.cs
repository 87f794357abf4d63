/*
 * Extends this service's branch and branch-area queries by overriding two base hooks, both reading
 * optional keys from the same queryParams dictionary. CreateBranchWhereExpression adds at most one
 * branch predicate, chosen by area selection, login branch and trade type. Convert2BranchAreaDTO
 * optionally filters areas by parent and projects them into id/name/pid DTOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoOutAppService
    {

        #region 创建过滤条件
        /// <summary>
        /// 创建BranchWhere表达式
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            // Starts from the base class's filter list and appends at most one predicate below.
            List<Expression<Func<t_bd_branch_info, bool>>> expList = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            // A missing key falls back to an empty string.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";
            // areaNo must be non-null whenever isArea is true, since it is trimmed here.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {//选中区域分支信息

                // A prefix match: areaNo " 01 " matches branch_clsno "0102".
                expList.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.branch_header == "0000" && e.trade_type != "1");
            }
            else
            {
                //如果不是总部 不是客户专柜 才显示自己分支
                if (loginBranchNo.Trim() != "0000")
                {
                    // With tradeType "1" no predicate is added, so only the base filters apply.
                    if (tradeType == "1")
                    {
                        //不显示自己
                    }
                    else
                    {
                        // Login "0012" matches branch_no "00120003" through its first four
                        // characters.
                        expList.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    expList.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                }
            }
            return expList;
        }

        #endregion 创建过滤条件

        #region 获取分支区域
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, dynamic> queryParams)
        {
            // A missing key leaves pid empty, which skips the parent filter.
            string pid = queryParams.ContainsKey("pid") ? queryParams["pid"].ToObject<string>() : "";
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }

            var q = query.Distinct()
                .Select(c => new BranchAreaDTO
                {
                    id = c.branch_clsno.Trim(),
                    name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                    pid = c.branch_cls_parent.Trim(),
                });
            return q.ToList();
        }
        #endregion 获取分支区域




    }
}
