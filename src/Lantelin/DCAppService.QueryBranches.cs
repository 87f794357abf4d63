/*
 * Returns branch records matching an area flag, area number and query parameters, each paired with
 * the branch that its apply_branch_no points to, from the same table. The total count is taken
 * before paging, and a page is cut only when both paging values are given.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {
        /// <summary>
        /// 查询门店档案
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranches(bool isArea, string areaNo, Dictionary<string, Object> queryParams, int? pageIndex, int? pageSize, out int total)
        {

            // The out value must be set before use; it is replaced by the real count below.
            total = 1;
            var whereLambdaList = CreateBranchWhereExpression(isArea, areaNo, queryParams);
            var outerQuery = this.Repository.Query<t_bd_branch_info, string>(whereLambdaList, t => t.branch_clsno, true);
            // Left join keeps every filtered branch; apply_branch_no and apply_branch_name are
            // null when no row matches.
            var query = from t in outerQuery
                        join l1 in this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null) on t.apply_branch_no equals l1.branch_no
                        into left1
                        from l1 in left1.DefaultIfEmpty()
                        select new BranchDTO
                        {
                            id = t.branch_no,
                            name = t.branch_name,
                            man = t.branch_man,
                            tel = t.branch_tel,
                            apply_branch_no = l1.branch_no,
                            apply_branch_name = l1.branch_name
                        };
            // This count runs before Skip/Take, so total is the full filtered row count, not the
            // page size.
            total = query.Count();
            // If either paging value is null, every matching row is returned.
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based: pageIndex 3, pageSize 20 skips 40 rows and takes 20.
                // Ordering by id replaces the earlier branch_clsno ordering.
                query = query.OrderBy(i => i.id).Skip(((int)pageSize) * ((int)pageIndex - 1)).Take((int)pageSize);
            }
            return query.ToList();
        }
    }
}
