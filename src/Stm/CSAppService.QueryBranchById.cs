/*
 * Looks up branches for a document. After rejecting a blank id, it filters the branch table with
 * an expression built from the area flag, area number and query parameters, sorts by branch_clsno,
 * and left-joins each branch to the branch named by its apply_branch_no, returning BranchDTO rows
 * with both branches' details.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 组合拆分
    /// </summary>
    public partial class CSAppService
    {
        #region 查询单据分店


        /// <summary>
        /// 查询单据分店
        /// </summary>
        /// <param name="id"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranchById(string id, bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // A null, empty or whitespace-only id returns null rather than an empty list, so
            // callers must check for null.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            else
            {
                // The filter depends only on isArea, areaNo and queryParams; id is used only in
                // the blank check above.
                var branchExp = this.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
                var temp = Repository.Query<t_bd_branch_info, string>(branchExp, s => s.branch_clsno, true);

                // Only branches with a non-empty branch_no can be join targets.
                var detailExp = from s in Repository.t_bd_branch_info
                                where s.branch_no != "" && s.branch_no != null
                                select s;
                // This is a left join, so a branch whose apply_branch_no matches no target is
                // still returned.
                return (from p in temp
                        join l1 in detailExp
                        on p.apply_branch_no equals l1.branch_no into g1
                        from l1 in g1.DefaultIfEmpty()
                        select new BranchDTO()
                        {
                            // The DTO id holds the branch number, not the id parameter.
                            id = p.branch_no,
                            name = p.branch_name,
                            man = p.branch_man,
                            tel = p.branch_tel,
                            apply_branch_no = l1.branch_no,
                            apply_branch_name = l1.branch_name
                        }).ToList();
            }
        }


        #endregion

    }
}
