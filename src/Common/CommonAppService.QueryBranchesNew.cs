/*
 * Lists branches of trade types 0, 1, 2, 3 and 8 as number/name pairs, optionally filtered by a
 * text match, and reports the full match count through total before an optional page is cut.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using System.Data;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        #region 门店

        /// <summary>
        /// （新）查询门店
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="total">总记录数</param>
        /// <returns>门店列表</returns>
        public List<BranchDTO> QueryBranchesNew(string query, int? pageIndex, int? pageSize, out int total)
        {
            total = 0;
            //门店类型（0：门店 1：供应商 2:仓库 3:配送中心 4:连锁店 5:供应商合同 8:平台服务点）
            //门店查询可以显示仓库
            IQueryable<t_bd_branch_info> queryBranch = Repository.t_bd_branch_info.Where(p =>
             p.trade_type.Equals("0") || p.trade_type.Equals("3")
            || p.trade_type.Equals("1") || p.trade_type.Equals("2") || p.trade_type.Equals("8"));
            // A null or empty query skips the filter, so every branch of those types matches.
            if (!string.IsNullOrEmpty(query))
            {
                queryBranch = queryBranch.Where(p => p.branch_no.Contains(query) || p.branch_name.Contains(query));
            }

            var results = queryBranch.Select(t => new BranchDTO()
            {
                id = t.branch_no,
                name = t.branch_name
            });

            // The count runs before paging, so total covers all matches, not just the returned
            // page.
            total = results.Count();

            // Paging happens only when both values are given; otherwise all matches come back
            // unsorted.
            if (pageIndex != null && pageSize != null)
            {
                // Pages are 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes 20,
                // ordered by branch number so the pages are stable.
                results = results.OrderBy(i => i.id).Skip((int)pageSize * ((int)pageIndex - 1)).Take((int)pageSize);
            }

            return results.ToList();
        }
        #endregion
    }
}
