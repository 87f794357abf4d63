/*
 * Narrows the branch and branch-area lookups of the stock in/out service by adding LINQ predicates
 * to the lists the base class builds. Both branch methods read type, loginBranchNo and
 * branchHeader from the query parameters, and add an area filter only when type is "0". The area
 * method can filter by parent and maps rows to DTOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService
    {
        //获取出入库预期数据时，分公司下拉的查询条件通过 CreateBranchWhereExpression 和 CreateBranchByIdWhereExpression 拼接；
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, String areaNo, Dictionary<string, object> queryParams)
        {
            var lst = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);

            // Only type goes through ToObject<string>(); loginBranchNo and branchHeader are
            // assigned straight through dynamic, so they must already be strings at runtime.
            String type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            String loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            String branchHeader = queryParams.ContainsKey("branchHeader") ? (dynamic)queryParams["branchHeader"] : "";

            //如果权限范围为按分公司
            if (!String.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))
                {
                    // When isArea is true, areaNo must not be null, because Trim is called on it.
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()) && branchHeader == "0000")
                    {
                        lst.Add(e => e.branch_clsno == areaNo.Trim());
                    }
                    else if (loginBranchNo.Trim() != "0000")
                    {
                        // This keeps branches whose first four characters of branch_no match the
                        // login branch, e.g. login "0101" keeps "010105".
                        lst.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
            }
            return lst;
        }

        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, String areaNo, Dictionary<string, object> queryParams)
        {
            var lst = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);

            String type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            String loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            String branch_header = queryParams.ContainsKey("branchHeader") ? (dynamic)queryParams["branchHeader"] : "";

            SysSettingService svc = new SysSettingService();
            // The setting defaults to "0", and only the exact value "1" turns this on.
            bool isPDorZC = svc.GetSystemValByVarId("isPDorZCbyHead", "0", true) == "1";
            if (loginBranchNo == "0000" && isPDorZC)
            {
                // With head office "0000" and the setting on, all branches whose header starts
                // with "0000" are listed; otherwise only the login branch's prefix is kept.
                lst.Add(e => e.branch_header.Substring(0,4) == "0000");
            }
            else
            {
                lst.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
            }

            //如果权限范围为按分公司
            if (!String.IsNullOrEmpty(type))
            {
                if ("0".Equals(type))
                {
                    if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    {
                        // branch_header here is the captured parameter, not the entity column, so
                        // when it isn't "0000" no row passes this predicate.
                        lst.Add(e => e.branch_clsno == areaNo.Trim() && branch_header == "0000" && e.trade_type != "1");
                    }
                }
            }
            return lst;
        }

        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            IQueryable<BranchAreaDTO> qlist;

            String pid = queryParams.ContainsKey("pid") ? ((dynamic)queryParams["pid"]).ToObject<string>() : "";
            if (!String.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }

            // Distinct runs on the entity rows before the projection. Each name shows the trimmed
            // code in brackets, e.g. code "01 " with name "East" gives "[01]East".
            qlist = query.Distinct().Select(c => new BranchAreaDTO()
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim(),
            });

            return qlist.ToList<BranchAreaDTO>();
        }
    }
}
