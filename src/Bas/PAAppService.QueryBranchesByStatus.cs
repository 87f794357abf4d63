/*
 * Builds a filtered, optionally paged list of branch records as BranchDTO objects. Each filter is
 * added to one IQueryable over the branch table, and nothing reaches the database until Count or
 * ToList runs. Each matching branch is then left-joined to the branch named in its
 * apply_branch_no, which fills the two apply fields.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PAAppService
    {
        /// <summary>
        /// query, clsNo, areaNo and loginBranchNo are trimmed without a null check, so callers must
        /// pass non-null strings; total is set only when both paging values are given.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string status,
            string query, int? pageIndex, int? pageSize, out int total,string loginTradeType="",string isRptQuery="0", string queryType = "")
        {
            total = 1;
            var q = Repository.t_bd_branch_info.AsQueryable();
            // Rows whose IsClose is "1" are hidden only when status is null or empty; any other
            // status includes them, and its value is otherwise unused.
            if (status == null || string.IsNullOrEmpty(status))
            {
                q = q.Where(b => b.IsClose!="1");
            }
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                q = q.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                q = q.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // This keeps branches whose class number begins with areaNo, so areaNo "01" keeps
                // branch_clsno "0103".
                q = q.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            }
            else //获取该门店及该门店下所有单店
            {
                // When the area filter is used, the login-branch scope is skipped, and a login
                // branch of "0000" gets no scope limit at all.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1") //加盟成人看成分公司
                    {
                        q = q.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else {
                        if (isRptQuery == "0")
                        {
                            q = q.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim()); //加盟总部过去加盟总部下所有门店
                        }
                        else
                        {
                            // This stays a subquery, so it becomes part of the same SQL as q
                            // instead of being loaded on its own.
                            var branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header);
                            q = q.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // The list is pipe-separated, so "1|2" keeps only rows whose trade_type is "1" or
                // "2".
                var arr = contrainTradeTypes.Split('|').ToList();
                q = q.Where(s => arr.Contains(s.trade_type));
            }
            //连锁下门店删除不包含总部
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // Rows survive only if the first four characters of their branch number equal a
                // four-character branch whose trade type is not in the list.
                var  unionQ = Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type)) ;

                var joinQ = from q1 in q
                       join r in unionQ on q1.branch_no.Trim().Substring(0, 4) equals r.branch_no.Trim()
                       select q1;
                q = joinQ;
            }
            if (!string.IsNullOrEmpty(queryType))
            {
                q = q.Where(s => s.trade_type == queryType.Trim());
            }
                var realQ = Repository.t_bd_branch_info.Where(s=>s.branch_no != "" && s.branch_no != null).AsQueryable();
                // GroupJoin followed by DefaultIfEmpty acts as a left join, so a branch with no
                // matching apply branch is still returned.
                var matchedItems = q.GroupJoin(realQ,
                    t => t.apply_branch_no,
                    b => b.branch_no,
                    (t, left1) => new
                    {
                        t,
                        left1
                    })
                    .SelectMany(h => h.left1.DefaultIfEmpty(), (l1, l2) => new BranchDTO
                    {
                        id = l1.t.branch_no,
                        name = l1.t.branch_name,
                        man = l1.t.branch_man,
                        tel = l1.t.branch_tel,
                        apply_branch_no = l2.branch_no,
                        apply_branch_name = l2.branch_name
                    });
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    total = matchedItems.Count();
                    // pageIndex is one-based, so pageIndex 3 with pageSize 20 skips 40 rows and
                    // takes 20; ordering by id gives Skip a fixed order.
                    matchedItems = matchedItems.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
                }
                // If either paging value is missing, every match is returned unordered and total
                // stays 1.
                return matchedItems.ToList();
        }
    }
}
