/*
 * Builds a filtered and optionally paged list of branch records from t_bd_branch_info, each paired
 * with its apply branch's number and name. Each filter is added to a deferred LINQ query, and the
 * database is queried only at the Count and ToList calls. Which branches are visible depends on
 * the area, the login branch, the login trade type and the report flag.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoOutAppService
    {
        /// <summary>
        /// query, clsNo, areaNo and loginBranchNo are trimmed without a null check, so callers must
        /// pass non-null strings, even when empty.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string status, string query, int? pageIndex, int? pageSize, out int total, string loginTradeType = "", string isRptQuery = "0", string queryType = "")
        {
                total = 1;
                var useBranches = this.Repository.t_bd_branch_info.AsQueryable();
                // Closed branches are excluded only when status is empty. Any non-empty status
                // keeps them, and its value is never compared.
                if (status == null || string.IsNullOrEmpty(status))

                {

                    useBranches = useBranches.Where(b => b.IsClose != "1");

                }

                if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
                {
                    useBranches = useBranches.Where(e => (e.branch_no.Contains(query.Trim())) || (e.branch_name.Contains(query.Trim())));
                }

                if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
                {
                    useBranches = useBranches.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
                }

                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                {
                    // This is a prefix match on the class number. For example, areaNo "01" keeps
                    // branch_clsno "0103". When this branch is taken, the login-branch scoping
                    // below is skipped.
                    useBranches = useBranches.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim() );
                }
                else
                {
                    // Login branch "0000" sees every branch unless an area filter applies.
                    if (loginBranchNo.Trim() != "0000")
                    {
                        if (loginTradeType == "1")
                        {
                            // Keeps branches under the login branch or headed by it. For example,
                            // login "0012" keeps "001203" and any branch whose branch_header is
                            // "0012".
                            useBranches = useBranches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                        }
                        else
                        {
                            if (isRptQuery == "0")
                            {
                                useBranches = useBranches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                            }
                            else
                            {
                                // This is a deferred subquery for the login branch's header. A row
                                // matches when the first four characters of its header or of its
                                // branch_no appear in that subquery.
                                var branch_header = from b in this.Repository.t_bd_branch_info
                                                    where b.branch_no == loginBranchNo.Trim()
                                                    select b.branch_header;
                                useBranches = from e in useBranches
                                              where branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4))
                                              select e;
                            }
                        }

                    }
                }

                if (!string.IsNullOrEmpty(contrainTradeTypes))
                {
                    // The list is pipe-separated. For example, "1|3" keeps trade types 1 and 3.
                    var arr = contrainTradeTypes.Split('|').ToList();
                    useBranches = useBranches.Where(s => arr.Contains(s.trade_type));
                }
                if (!string.IsNullOrEmpty(filterTradeTypes))
                {
                    var arr1 = filterTradeTypes.Split('|').ToList();
                    // The join keeps a branch only if a four-character parent whose number equals
                    // its first four characters exists, and that parent's trade type is not in the
                    // list. Branches with no such parent drop out.
                    useBranches = useBranches.Join(this.Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr1.Contains(t.trade_type)),
                        q1 => q1.branch_no.Trim().Substring(0, 4),
                        r => r.branch_no.Trim(),
                        (q1,r)=>q1);
                }

                if (!string.IsNullOrEmpty(queryType))
                {
                    useBranches = useBranches.Where(s => s.trade_type == queryType.Trim());
                }

                // The left join keeps branches that have no apply branch, with their apply fields
                // left null.
                var q = from t in useBranches
                        join b in this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null)
                            on t.apply_branch_no equals b.branch_no into left1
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
                // total counts every match before paging is applied.
                total = q.Count();
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    // pageIndex is 1-based. For example, page 2 with size 20 skips 20 rows and
                    // takes 20. Ordering by id gives Skip a stable order. Unpaged results are left
                    // unordered.
                    q = q.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
                }
                return q.ToList();
        }
    }
}
