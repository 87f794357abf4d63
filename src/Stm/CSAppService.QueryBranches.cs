/*
 * Returns branch records that match a filter built from the area flag, area number and query
 * parameters, each paired with the branch named by its apply_branch_no. The filtered set is
 * left-joined to the branch table, counted into total, and then optionally ordered and paged
 * before being materialized.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System.Linq.Expressions;
using EVMETOR.ISHOP4.BLL.Utility;
using EVMETOR.ISHOP4.Common.Utility;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Common;
using System.Data;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService

    {
        /// <summary>
        /// 查询机构
        /// </summary>
        public List<BranchDTO> QueryBranches(bool isArea, string areaNo,
            Dictionary<string, object> queryParams, int? pageIndex, int? pageSize, out  int total)
        {
            total = 1;
            var predicates = CreateBranchWhereExpression(isArea, areaNo, queryParams);
            var orgs = this.Repository.Query<t_bd_branch_info, string>(predicates, e => e.branch_clsno);
            var left = orgs;
            // Join candidates leave out branches whose number is empty or null.
            var right = Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            // GroupJoin followed by SelectMany over DefaultIfEmpty is a left outer join: a branch
            // with no matching apply branch is still kept.
            var orgLeftData = left.GroupJoin(right, t => t.apply_branch_no, l => l.branch_no,
                (t, l1) => new { t, left1 = l1.DefaultIfEmpty() })
                .SelectMany(h2 => h2.left1, (h2, l1) => new BranchDTO
                {
                    id = h2.t.branch_no,
                    name = h2.t.branch_name,
                    man = h2.t.branch_man,
                    tel = h2.t.branch_tel,
                    apply_branch_no = l1.branch_no,
                    apply_branch_name = l1.branch_name
                });
            // The count is taken before paging, so total is the full match count.
            total = orgLeftData.Count();
            if (pageIndex != null && pageSize != null)
                orgLeftData = orgLeftData.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            return orgLeftData.ToList();
        }
    }
}
