/*
 * Builds a filtered, optionally paged list of open branches for a branch picker, along with the
 * total match count. Text, class-prefix and area filters narrow the query first. The login branch,
 * the operator and a system setting then set how far the caller can see. Trade-type include and
 * exclude lists are applied last, and each branch is left-joined to its apply branch. The query
 * runs only at the count and the final list.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class TEAppService
    {
        /// <summary>
        /// query, clsNo, areaNo and loginBranchNo must not be null, because Trim is called on them
        /// before any check.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0")
        {
            // The setting defaults to "3". Later branches test it for "1", which enables the chain
            // head-store rule, and "2", which narrows to the login branch.
            string branchTypeFlg = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3", true);
            total = 1;

            // Only branches whose IsClose is not "1" can appear in the result.
            var branchQuery = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                branchQuery = branchQuery.Where(e => e.branch_no.Contains(query.Trim()) || (e.branch_name.Contains(query.Trim())));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                branchQuery = branchQuery.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // The area is matched as a prefix of the class number. For example, areaNo "01"
                // keeps class numbers that start with "01".
                branchQuery = branchQuery.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                // Branch numbers with trade type "1" are loaded into memory and then matched
                // against the first four characters of each branch_no, which finds branches that
                // belong to those stores.
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();

                switch (chainStoreType)
                {
                    // "1" keeps headquarters branches that are neither trade type "1" nor under
                    // such a store, while "0" keeps headquarters branches plus anything under one.
                    // Any other value adds no filter.
                    case "1":
                        branchQuery = branchQuery
                            .Where(e => ((
                                e.branch_header == "0000"
                                && e.trade_type != "1"
                                 )
                                && !(chainStoreBranches.Contains(e.branch_no.Substring(0, 4)))));
                        break;
                    case "0":
                        branchQuery = branchQuery.Where(e => (
                            e.branch_header == "0000"
                            || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)))
                            );
                        break;
                }
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {//非总部用户

                    // A login with trade type "1" and setting "1" also sees branches whose header
                    // is the login branch. Otherwise only branches sharing its four-character
                    // prefix remain.
                    if (loginTradeType == "1" && branchTypeFlg == "1")//连锁总店
                    {
                        branchQuery = branchQuery.Where(e =>
                        (e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                        || e.branch_header == loginBranchNo.Trim()
                        ));
                    }
                    else
                    {
                        branchQuery = branchQuery.Where(e =>
                        (e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                        ));
                    }

                }
                else
                {//如果是admin、00总部用户可以取到连锁分店
                    // Operator "1001" gets no extra scope filter in the headquarters path.
                    if (currentOperId != "1001")
                    {
                        var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();

                        switch (chainStoreType)
                        {
                            case "1":
                                branchQuery = branchQuery
                                    .Where(e => ((
                                        e.branch_header == "0000"
                                        && e.trade_type != "1"
                                         )
                                        && !(chainStoreBranches.Contains(e.branch_no.Substring(0, 4)))));
                                break;
                            case "0":
                                branchQuery = branchQuery.Where(e => (
                                    e.branch_header == "0000"
                                    || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)))
                                    );
                                break;
                        }

                        // In this path the login branch is "0000", so setting "2" keeps only
                        // branches whose numbers begin with "0000".
                        if (branchTypeFlg == "2")
                        {//档口
                            branchQuery = branchQuery.Where(e => (
                                    e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                                    ));
                        }
                    }

                }
            }

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // The list is pipe-separated. For example, "1|5" keeps branches with trade type
                // "1" or "5".
                var arr = contrainTradeTypes.Split('|').ToList();
                branchQuery = branchQuery.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // The inner join on trimmed branch numbers acts as an exclusion. Rows survive only
                // if a branch with the same number has a trade type outside the list.
                branchQuery = branchQuery.Join(Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true) && !arr.Contains(t.trade_type)), q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }

            //存在不匹配的数据
            var selectList = branchQuery
                .GroupJoin(Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null), t => t.apply_branch_no, b => b.branch_no, (t, left1) => new
                {
                    t,
                    left1
                })
            .SelectMany(joined => joined.left1.DefaultIfEmpty(), (joined, l1) => new BranchDTO
            {
                id = joined.t.branch_no,
                name = joined.t.branch_name,
                man = joined.t.branch_man,
                tel = joined.t.branch_tel,

                apply_branch_no = l1.branch_no,
                apply_branch_name = l1.branch_name
            });

            // Branches with no matching apply branch still appear, with null apply number and
            // name. The total is counted before paging.
            total = selectList.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based. For example, pageIndex 3 with pageSize 20 skips 40 rows
                // and returns the next 20, ordered by branch number.
                selectList = selectList.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            // If either paging value is missing, every match is returned without a set order.
            return selectList.ToList();
        }
    }
}
