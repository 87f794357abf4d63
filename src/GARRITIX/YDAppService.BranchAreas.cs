/*
 * Overrides two branch-area hooks of the base service so that branch-area lookups depend on the
 * "type" and "pid" query parameters. Convert2BranchAreaDTO narrows the query to root or child
 * areas and projects each row to an id/name/pid DTO. CreateBranchAreaWhereExpression returns the
 * base filters only when type is "0".
 */
using System;
using System.Web;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using System.Linq.Expressions;
using System.Linq;
using System.Transactions;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System.Drawing.Imaging;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class YDAppService
    {

        #region 重写基类方法

        /// <summary>
        /// 重载基本部门方法，只能查子部门
        /// </summary>
        /// <param name="query"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            // A missing key becomes an empty string, so the checks below treat it as not supplied.
            string areaCLs = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string pid = queryParams.ContainsKey("pid") ? ((dynamic)queryParams["pid"]).ToObject<string>() : "";

            if (!string.IsNullOrEmpty(areaCLs))
            {
                // Type "1" with no pid keeps only root areas, whose parent is null or empty. When
                // a pid is given, the parent filter below applies instead.
                if ("1".Equals(areaCLs) && string.IsNullOrEmpty(pid))
                {
                    query = query.Where(p => p.branch_cls_parent == null || p.branch_cls_parent == "");
                }
            }

            //对当前用户选择的部门进行限制查询
            if (!string.IsNullOrEmpty(pid))
            {
                // This applies for any type. For example, pid "01" returns only areas whose parent
                // is "01".
                query = query.Where(p => p.branch_cls_parent == pid);
            }

            //查询树状列表
            var branchArea = query
                .Distinct()
                .Select(c => new BranchAreaDTO
                {
                    id = c.branch_clsno.Trim(),
                    name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                    pid = c.branch_cls_parent.Trim()
                });

            //查询树状列表
            return branchArea.ToList();
        }




        /// <summary>
        /// 查找相关部门
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<Expression<Func<t_bd_branch_area, bool>>> baseArea = new List<Expression<Func<t_bd_branch_area, bool>>>();
            string areaCLs = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // Any type other than "0", including a missing one, returns an empty list, so no
            // conditions are added.
            if ("0".Equals(areaCLs))
            {
                baseArea.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }

            return baseArea;
        }





        #endregion
    }
}
