/*
 * Looks up branch records that match filters built from the area flag, area number and extra query
 * parameters. Each result is paired with the branch its apply_branch_no points to, and the whole
 * set is returned as a list of BranchDTO.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {
        public List<BranchDTO> QueryBranchById(string id, bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // A null, empty or whitespace-only id returns null rather than an empty list.
            if (id == null || string.IsNullOrEmpty(id.Trim()))
                return null;
            var branchWheres = CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            var exp = this.Repository.Query<t_bd_branch_info,string>(branchWheres, s => s.branch_clsno, true);

            var n1 = exp;
            // DefaultIfEmpty makes this a left join, so branches whose apply_branch_no matches no
            // non-empty branch_no stay in the result.
            var branchList = from p in n1
                             join b in this.Repository.t_bd_branch_info.Where(s=>s.branch_no!="" && s.branch_no!=null) on p.apply_branch_no equals b.branch_no into left1
                             from l1 in left1.DefaultIfEmpty()
                             select new BranchDTO
                             {
                                 id = p.branch_no,
                                 name = p.branch_name,
                                 man = p.branch_man,
                                 tel = p.branch_tel,
                                 apply_branch_no = l1.branch_no,
                                 apply_branch_name = l1.branch_name
                             };
            // ToList runs the query here.
            return branchList.ToList();
        }

    }
}
