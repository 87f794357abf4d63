/*
 * Builds a filtered list of branch records as BranchDTO rows, paged when both page values are
 * given. Filters are stacked on one query over the branch table: open status, text search and
 * class prefix first, then a permission scope chosen by the area flag, login branch and trade
 * type, then trade-type include and exclude rules. Each branch is then left-joined to the branch
 * named in its apply_branch_no to fill the apply fields. The total is counted before paging, so it
 * covers every match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RebatePlanAppService
    {
        #region 门店选择

        /// <summary>
        /// 门店选择
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string status, string query, int? pageIndex, int? pageSize, out int total, string loginTradeType = "", string isRptQuery = "0", string queryType = "")
        {
            var temp = Repository.t_bd_branch_info.AsQueryable();

            // Closed branches are dropped only when status is null or empty; any other status
            // keeps closed ones too.
            if (status == null || string.IsNullOrEmpty(status))
            {
                temp = temp.Where(b => b.IsClose != "1");
            }

            total = 1;

            // query, clsNo, areaNo and loginBranchNo are trimmed directly, so callers must pass
            // non-null strings.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                temp = temp.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }

            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                temp = temp.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))            //如果是区域权限
            {
                // Keeps branches whose class number starts with the area code, e.g. area "01"
                // keeps class "0103".
                temp = temp.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            }
            else
            {
                //不是总部权限
                if (loginBranchNo.Trim() != "0000")
                {
                    //如果登陆门店是总账角色或门店角色显示自身网点
                    if (loginTradeType == "1")
                    {
                        // Matches on the first four characters of branch_no, or on a header equal
                        // to the login branch.
                        temp = temp.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {

                        if (isRptQuery == "0")
                        {
                            temp = temp.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {

                            //如果登陆门店是管辖店角色显示自身网点和下辖的门店
                            var branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header);
                            // branch_header is not run on its own; it is built into the outer
                            // query as a subquery on the login branch's header.
                            temp = temp.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Pipe-separated list, e.g. "1|3" keeps only trade types "1" and "3".
                var paras = contrainTradeTypes.Split('|').ToList();
                temp = temp.Where(s => paras.Contains(s.trade_type));
            }


            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var paras = filterTradeTypes.Split('|').ToList();
                // Keeps a row only if a four-character branch matching its first four branch_no
                // characters exists with a trade type outside the list.
                temp = temp.Join(Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !paras.Contains(t.trade_type)), q1 => q1.branch_no.Trim().Substring(0, 4), r => r.branch_no.Trim(), (q1, r) => q1);
            }


            if (!string.IsNullOrEmpty(queryType))
            {
                temp = temp.Where(s => s.trade_type == queryType.Trim());
            }
            // GroupJoin with DefaultIfEmpty is a left outer join, so branches without a matching
            // apply branch still appear.
            var result = temp
                .GroupJoin(Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null), t => t.apply_branch_no, b => b.branch_no, (t, left1) => new { t = t, left1 = left1 })
                    .SelectMany(g => g.left1.DefaultIfEmpty(), (g, l1) => new BranchDTO()
                    {
                        id = g.t.branch_no,
                        name = g.t.branch_name,
                        man = g.t.branch_man,
                        tel = g.t.branch_tel,
                        apply_branch_no = l1.branch_no,
                        apply_branch_name = l1.branch_name
                    });


            total = result.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based: page 3 of size 20 skips 40 rows and takes 20, ordered by
                // id.
                result = result.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return result.ToList();
        }

        #endregion
    }
}
