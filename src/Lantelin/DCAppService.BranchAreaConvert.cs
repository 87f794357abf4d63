/*
 * Filters branch-area rows by request parameters and projects them into DTOs, and builds optional
 * predicates that narrow rows to one area number. Both methods read "type" from the same parameter
 * dictionary and treat a missing key as empty.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {
        public virtual List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, dynamic> queryParams)
            {
                String type = (queryParams.ContainsKey("type") ? queryParams["type"].ToObject<String>() : "");
                String pid = (queryParams.ContainsKey("pid") ? queryParams["pid"].ToObject<String>() : "");
                if (!String.IsNullOrEmpty(type))
                {
                    // Type "1" without a pid keeps only top-level rows, whose parent is null or
                    // empty.
                    if ("1".Equals(type) && String.IsNullOrEmpty(pid))
                    {
                        query = query.Where(p => p.branch_cls_parent == null || p.branch_cls_parent == "");
                    }
                }
                // A pid filters regardless of type, so type "1" with pid "A" returns the children
                // of "A".
                if (!String.IsNullOrEmpty(pid))
                {
                    query = query.Where(p => p.branch_cls_parent == pid);
                }

                // Codes are trimmed and the name is prefixed with the bracketed code, so code "01
                // " and name "North" give "[01]North".
                var innerQry = query.Distinct().Select(c => new BranchAreaDTO
                {
                    id = c.branch_clsno.Trim(),
                    name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                    pid=c.branch_cls_parent.Trim()
                });
                return innerQry.ToList();            
             }



        public virtual List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, String areaNo, Dictionary<string, dynamic> queryParams)
        {
            List<Expression<Func<t_bd_branch_area, bool>>> wheres = new List<Expression<Func<t_bd_branch_area, bool>>>();
            String type = (queryParams.ContainsKey("type") ? queryParams["type"].ToObject<String>() : "");
            // Only type "0" can add a predicate; any other type returns an empty list.
            if ("0".Equals(type))
            {
                if (isArea && !String.IsNullOrEmpty(areaNo.Trim()))
                {
                    wheres.Add(p => p.branch_clsno == areaNo.Trim());
                }
            }       
            return wheres;
        }
    }
}
