/*
 * Returns a list of branches with trade type "5", each paired with the branch named in its
 * apply_branch_no, and reports how many rows matched before paging. Filters come in through a
 * dictionary of parameters. The "type" value picks one of three scope rules, and each rule depends
 * on the login branch, its trade type and the area-manager flag. All conditions are collected as
 * predicates, passed to Repository.Query together, and the result is then left-joined to every
 * branch that has a number.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class APAppService
    {
        public List<BranchDTO> QueryBrancheWarehouseInSend(Dictionary<string, dynamic> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            total = 0;
            var predicates = new List<Expression<Func<t_bd_branch_info, bool>>>();

            // A missing key leaves the value empty, and empty values are treated as "no filter"
            // further down.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : string.Empty;
            string branchHeader = queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : string.Empty;
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : string.Empty;
            // The flag can only be true when the key is present and its value converts to true.
            bool isAreaManager = queryParams.ContainsKey("isAreaManager") && SIConverter.TryBool(queryParams["isAreaManager"]);
            string currentAreaNo = queryParams.ContainsKey("currentAreaNo") ? queryParams["currentAreaNo"] : string.Empty;

            string query = queryParams.ContainsKey("query") ? queryParams["query"] : string.Empty;
            string clsNo = queryParams.ContainsKey("clsNo") ? queryParams["clsNo"] : string.Empty;
            // The "type" parameter picks the scope block below. Any value other than "2", "3" or
            // "8" adds no scope rule at all.
            string area = queryParams.ContainsKey("type") ? queryParams["type"] : string.Empty;

            // This condition is added first, so every result has trade type "5" whatever other
            // filters apply.
            predicates.Add(p => p.trade_type == "5");
            if (!String.IsNullOrEmpty(clsNo))
            {
                predicates.Add(p => p.branch_clsno == clsNo);
            }
            if (!string.IsNullOrWhiteSpace(query))
                predicates.Add(p => p.branch_name.Contains(query) || p.branch_no.Contains(query));

            if (area == "2")
            {
                if (loginBranchNo == "0000" || isAreaManager)
                {
                    // Candidates are matched on the first four characters of their number. For
                    // example, a candidate "00120005" passes when "0012" is in this list. Numbers
                    // starting with "0000" are also kept.
                    var branch_nos = Repository.t_bd_branch_info.Where(p => p.trade_type != "2" && p.trade_type != "1").Select(p => p.branch_no).ToList();
                    if (branch_nos != null && branch_nos.Count() > 0)
                        predicates.Add(p => branch_nos.Contains(p.branch_no.Substring(0, 4)) || p.branch_no.StartsWith("0000"));
                    else
                        predicates.Add(p => p.branch_no.StartsWith("0000"));
                }
                else
                {
                    // Trade type "1" excludes its own prefix, "2" ends with null rather than an
                    // empty list, and any other type is limited to its own prefix.
                    if (loginTradeType == "1")
                        predicates.Add(p => !p.branch_no.StartsWith(loginBranchNo));//排除自己
                    else if (loginTradeType == "2")
                        return null;
                    else
                        predicates.Add(p => p.branch_no.StartsWith(loginBranchNo));
                }
            }
            else if (area == "3")
            {
                if (loginBranchNo == "0000" || isAreaManager)
                {
                    IEnumerable<string> branch_nos = Repository.t_bd_branch_info.Where(p => p.trade_type == "3" || p.trade_type == "8").Select(p => p.branch_no);
                    // When no branch has type 3 or 8, the method returns null, so callers must
                    // handle null as well as an empty list.
                    if (branch_nos == null || branch_nos.Count() <= 0)
                        return null;
                    predicates.Add(p => branch_nos.Contains(p.branch_no.Substring(0, 4)));
                }
                else if (loginTradeType == "3" || loginTradeType == "8")
                {
                    // The login branch itself is left out of the prefix list.
                    var branch_nos = Repository.t_bd_branch_info.Where(p => ((p.trade_type == "3" || p.trade_type == "8") && p.branch_no != loginBranchNo)).Select(p => p.branch_no).ToList();
                    if (branch_nos == null || branch_nos.Count() <= 0)
                        return null;
                    predicates.Add(p => branch_nos.Contains(p.branch_no.Substring(0, 4)));
                }
                else if (loginTradeType == "2")
                    predicates.Add(p => p.branch_no.StartsWith(loginBranchNo));
                else
                    return null;
            }
            else if (area == "8")
            {
                // A head office that is not an area manager sees all type 3 and 8 prefixes. An
                // area manager sees only those whose branch_clsno equals currentAreaNo. For other
                // logins, type "1" returns null and types 3 and 8 keep their own prefix. Any other
                // type adds no scope rule.
                if (loginBranchNo == "0000" && !isAreaManager)
                {
                    IEnumerable<string> branch_nos = Repository.t_bd_branch_info.Where(p => p.trade_type == "3" || p.trade_type == "8").Select(p => p.branch_no);
                    if (branch_nos == null || branch_nos.Count() <= 0)
                        return null;
                    else
                        predicates.Add(p => branch_nos.Contains(p.branch_no.Substring(0, 4)));
                }
                else if (isAreaManager)
                {
                    IEnumerable<string> branch_nos = Repository.t_bd_branch_info.Where(p => ((p.trade_type == "3" || p.trade_type == "8") && p.branch_clsno == currentAreaNo)).Select(p => p.branch_no);
                    if (branch_nos == null || branch_nos.Count() <= 0)
                        return null;
                    else
                        predicates.Add(p => branch_nos.Contains(p.branch_no.Substring(0, 4)));
                }
                else
                {
                    if (loginTradeType == "1")
                        return null;
                    else if (loginTradeType == "3" || loginTradeType == "8")
                        predicates.Add(p => p.branch_no.StartsWith(loginBranchNo));
                }
            }
            
            // The collected predicates are passed with branch_clsno as the ordering key.
            IQueryable<t_bd_branch_info> query1 = Repository.Query(predicates, e => e.branch_clsno, true);
            // Branches with an empty or null number are dropped, so they can never pair with an
            // apply_branch_no.
            var query2 = Repository.t_bd_branch_info
        .Where(s => s.branch_no != "" && s.branch_no != null);

            // GroupJoin followed by DefaultIfEmpty acts as a left outer join. A branch with no
            // matching apply branch is still returned, and its apply fields carry no value.
            var result = query1.GroupJoin(
            query2,
            t => t.apply_branch_no,
            b => b.branch_no,
            (t, ters) => new { t = t, left1 = ters })
        .SelectMany(joined => joined.left1.DefaultIfEmpty(),
        (joined, l1) => new BranchDTO
        {
            id = joined.t.branch_no,
            name = joined.t.branch_name,
            man = joined.t.branch_man,
            tel = joined.t.branch_tel,
            apply_branch_no = l1.branch_no,
            apply_branch_name = l1.branch_name
        });

            // The count covers the full joined result, so total reports all matches rather than
            // just one page.
            total = result.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Paging only happens when both values are given and pageIndex counts from 1. For
                // example, page 3 with size 20 skips 40 rows and takes 20, sorted by branch
                // number.
                result = result.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return result.ToList();
        }
    }
}
