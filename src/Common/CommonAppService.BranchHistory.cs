/*
 * Looks up branch history records whose number or name contains a search text and maps them to
 * id/name DTOs, either as one unpaged list or as a page together with the filtered total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Common
{
    //程序描述：公用服务层接口实现
    public partial class CommonAppService
    {
        /// <summary>
        /// 根据编号查询机构历史信息
        /// </summary>
        /// <param name="id">机构编号</param>
        /// <returns>机构历史信息</returns>
        public List<BranchHisDTO> QueryBranchHisById(string id)
        {
            // A blank or whitespace-only id gives null rather than an empty list.
            if (string.IsNullOrEmpty(id.Trim())) return null;

            // The trimmed id is matched as a substring of either the branch number or the branch
            // name.
            var list = Repository.t_bd_branch_info_his.Where(b => b.branch_no.Contains(id.Trim()) || b.branch_name.Contains(id.Trim()));
            return list.Select(p => new BranchHisDTO { id = p.branch_no, name = p.branch_name }).ToList();
        }

        /// <summary>
        /// 查询机构历史信息
        /// </summary>
        /// <param name="query">查询字符串</param>
        /// <param name="pageIndex">页位置（从1开始）</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="total">总条数</param>
        /// <returns>机构历史信息</returns>
        public List<BranchHisDTO> QueryBranchHises(string query, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            var list = Repository.t_bd_branch_info_his.ToList();
            // Filtering happens only when the trimmed query has text; otherwise every history row
            // is kept.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
                list = list.Where(b => b.branch_no.Contains(query.Trim()) || b.branch_name.Contains(query.Trim())).ToList();
            
            // The total is counted after filtering but before paging, so it is the full match
            // count.
            total = list.Count;
            var branches = list.Select(t => new BranchHisDTO { id = t.branch_no, name = t.branch_name });
            // Ordering and paging apply only when both values are given; for example, pageIndex 3
            // and pageSize 20 skip 40 rows and take 20.
            if (pageIndex != null && pageSize != null)
                branches = branches.OrderBy(i => i.id).Skip((int) (pageSize * (pageIndex - 1))).Take((int) pageSize);

            return branches.ToList();
        }
    }
}
