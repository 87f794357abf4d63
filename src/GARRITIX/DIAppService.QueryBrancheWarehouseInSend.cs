/*
 * Builds a query for delivery branches (trade_type "5") that can file loss reports, narrowed by
 * optional class and search filters and by a per-type rule based on the caller's login branch,
 * trade type and area-manager flag. The collected predicates go to Repository.Query, ordered by
 * branch_clsno. Each result is then left-joined to the branch named by its apply_branch_no and
 * projected into BranchDTO. An unknown type, or an unhandled trade type under type "3", returns
 * null instead of a query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DIAppService
    {
        /// <summary>
        /// 可报损仓库机构查询
        /// </summary>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public IQueryable<BranchDTO> QueryBrancheWarehouseInSend(Dictionary<string, dynamic> queryParams)
        {
            // Every filter below is added here and handed to Repository.Query together.
            List<Expression<Func<t_bd_branch_info, bool>>> exps = new List<Expression<Func<t_bd_branch_info, bool>>>();

            // Missing keys become empty strings; with type "2", an empty loginBranchNo is not
            // "0000", so StartsWith("") keeps every branch.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : string.Empty;

            string branchHeader = queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : string.Empty;

            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : string.Empty;

            bool isAreaManager = queryParams.ContainsKey("isAreaManager") ? SIConverter.TryBool(queryParams["isAreaManager"]) : false;

            string currentAreaNo = queryParams.ContainsKey("currentAreaNo") ? queryParams["currentAreaNo"] : string.Empty;

            string query = queryParams.ContainsKey("query") ? queryParams["query"] : string.Empty;

            string clsNo = queryParams.ContainsKey("clsNo") ? queryParams["clsNo"] : string.Empty;

            string type = queryParams.ContainsKey("type") ? queryParams["type"] : string.Empty;

            //只有配送【5】可以申请报损
            exps.Add(p => p.trade_type == "5");
            // A whitespace-only clsNo still passes this check, unlike the query test below.
            if (!string.IsNullOrEmpty(clsNo))
            {
                exps.Add(p => p.branch_clsno == clsNo);
            }

            // Matches the search text anywhere in either the branch name or the branch number.
            if (!string.IsNullOrWhiteSpace(query))
                exps.Add(p => p.branch_name.Contains(query) || p.branch_no.Contains(query));

            //列出区域仓库 区域  地市仓库可报损
            if (type == "2")
            {
                // Area managers see only their area's class; a "0000" login that is not an area
                // manager gets no extra filter.
                if (isAreaManager)
                {
                    exps.Add(p => p.branch_clsno == currentAreaNo);

                }
                else if (loginBranchNo != "0000")
                {

                    // For example, login "0102" keeps "010203" but drops "0201".
                    exps.Add(p => p.branch_no.StartsWith(loginBranchNo));
                }
            }
            //出库仓库
            else if (type == "3")
            {
                // Excludes branches whose first four characters equal the number of any trade_type
                // "1" branch.
                if (loginBranchNo == "0000" || isAreaManager || loginTradeType == "8")
                {
                    // The excluded numbers are loaded into a list first, so the predicate checks
                    // against that fixed list.
                    var hq = new { withoutBranch = Repository.t_bd_branch_info.Where(p => p.trade_type == "1").Select(p => p.branch_no).ToList() };

                    if (hq.withoutBranch != null && hq.withoutBranch.Count > 0)
                        exps.Add(p => !hq.withoutBranch.Contains(p.branch_no.Substring(0, 4)));
                }
                else if (loginTradeType == "3" || loginTradeType == "2")
                {

                    var hq = new { withoutBranch = Repository.t_bd_branch_info.Where(p => p.trade_type == "1").Select(p => p.branch_no).ToList() };
                    if (hq.withoutBranch != null && hq.withoutBranch.Count > 0)
                        exps.Add(p => !hq.withoutBranch.Contains(p.branch_no.Substring(0, 4)));

                    // Also hides branches under the caller's own branch prefix.
                    exps.Add(p => !p.branch_no.StartsWith(loginBranchNo));
                }
                else if (loginTradeType == "1")
                {
                    // Keeps branches whose four-character prefix is a trade_type "2" branch
                    // number, or that start with "0000"; with no such branches, only "0000" ones
                    // remain.
                    var hq = new { withoutBranch = Repository.t_bd_branch_info.Where(p => p.trade_type == "2").Select(p => p.branch_no).ToList() };
                    if (hq.withoutBranch != null && hq.withoutBranch.Count > 0)
                        exps.Add(p => hq.withoutBranch.Contains(p.branch_no.Substring(0, 4)) || p.branch_no.StartsWith("0000"));
                    else
                        exps.Add(p => p.branch_no.StartsWith("0000"));
                }
                else
                {
                    // Callers must handle null here, not an empty result.
                    return null;
                }
            }
            else if (type == "5")
            {
                // Types "5" and "8" share this rule: trade type "3" logins drop branches whose
                // first four characters equal their login branch.
                if (loginTradeType == "3")
                {
                    exps.Add(p => p.branch_no.Substring(0, 4) != loginBranchNo);
                }
            }
            else if (type == "8")
            {
                if (loginTradeType == "3")
                {
                    exps.Add(p => p.branch_no.Substring(0, 4) != loginBranchNo);
                }
            }
            else
            {
                // Any other type, including an empty one, also yields null.
                return null;
            }


            var left = Repository.Query<t_bd_branch_info, string>(exps, p => p.branch_clsno, true);

            // Blank or null branch numbers are left out, so an empty apply_branch_no finds no
            // match.
            var right = Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            // Left outer join: a branch with no matching attached branch is still returned, with
            // null apply fields.
            var join = left.GroupJoin(right, p => p.apply_branch_no, b => b.branch_no, (t, left1) => new { t, left1 = left1 }).SelectMany(h1 => h1.left1.DefaultIfEmpty(), (h1, l1) => new BranchDTO { id = h1.t.branch_no, name = h1.t.branch_name, man = h1.t.branch_man, tel = h1.t.branch_tel, apply_branch_no = l1.branch_no, apply_branch_name = l1.branch_name });


            // The query is deferred and runs only when the caller enumerates it.
            return join;
        }
    }
}
