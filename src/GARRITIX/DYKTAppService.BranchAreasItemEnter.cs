/*
 * Overrides two base-class hooks: one turns a branch-area query into a deduplicated DTO list
 * narrowed by optional "type" and "pid" parameters, the other reuses the base where-expression
 * builder for item entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService
    {
        #region  重写基类虚方法
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            // A missing key becomes an empty string, and a present value is read through a dynamic
            // ToObject call.
            string type = !queryParams.ContainsKey("type") ? "" : ((dynamic)queryParams["type"]).ToObject<string>();
            string pid = !queryParams.ContainsKey("pid") ? "" : ((dynamic)queryParams["pid"]).ToObject<string>();

            if (!string.IsNullOrEmpty(type))
            {
                // Type "1" without a pid keeps only top-level areas, whose parent is null or
                // empty; other types add no filter.
                if ("1".Equals(type) && string.IsNullOrEmpty(pid))
                {
                    query = query.Where(p => p.branch_cls_parent == null || p.branch_cls_parent == "");
                }
            }
            if (!string.IsNullOrEmpty(pid))
            {
                //上级
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            //  排除重复项
            IQueryable<t_bd_branch_area> query2 = query.Distinct();

            // The name puts the trimmed code in brackets, so code "01" named "North" gives
            // "[01]North".
            var result = query2.Select(c => new BranchAreaDTO()
                {
                    id = c.branch_clsno.Trim(),
                    name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                    pid = c.branch_cls_parent.Trim()
                });

            return result.ToList();
        }


        #endregion

        #region 重写基类受保护的虚方法
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion
    }
}
