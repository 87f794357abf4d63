/*
 * Builds a filtered, optionally paged list of open branches for a login branch by composing an
 * Entity Framework query over the repository's branch table. Conditions are appended as deferred
 * IQueryable filters in a fixed sequence: text search and class prefix, then either area and
 * chain-store rules or login-branch visibility, then trade-type include, exclude and exact-match
 * lists. The branches are then left-joined to the same table to resolve each one's apply branch,
 * counted into total, and paged only when both page values are given.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core; using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.AutoMapper;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Stm
{
    //! 单据表应用服务实现类
    public partial class OOAppService
    {
        /// <summary>
        /// 5.0  获取门店列表信息
        /// </summary>
        /// <param name="loginBranchNo"></param>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes,
            string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0", string isRptQuery = "0",string queryType = "")
        {
            // A chain store type of "2" gets the same filtering as "1" in the switch below.
            if (chainStoreType == "2") {
                chainStoreType = "1";
            }
            total = 1;
            var branches = this.Repository.t_bd_branch_info.Where(t => t.IsClose != "1");
            // query and clsNo are trimmed before any check, so both must be non-null strings.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                branches = branches.Where(b => b.branch_no.Contains(query.Trim()) || b.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim())) {
                branches = branches.Where(b => b.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Keeps branches whose class number starts with the trimmed area number.
                branches = branches.Where(t => t.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                // Loads the chain-store (trade type "1") branch numbers into memory so the switch
                // can test each branch's first four characters against them.
                var chainStoreBranches = this.Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                switch (chainStoreType)
                {
                    // Any chain store type other than "1" or "0" adds no filter here.
                    case "1":
                        // Keeps branches under header "0000" that are not chain stores themselves
                        // and whose four-character prefix is not a chain-store number.
                        branches = branches.Where(t => t.branch_header == "0000" && t.trade_type != "1" && !chainStoreBranches.Contains(t.branch_no.Substring(0,4)));
                        break;
                    case "0":
                        // Keeps branches under header "0000" or whose four-character prefix is a
                        // chain-store number.
                        branches = branches.Where(t => t.branch_header == "0000" || chainStoreBranches.Contains(t.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                // A login branch of "0000" gets no visibility filter and sees every branch left by
                // the earlier filters.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        // A chain-store login sees branches whose number starts with its own
                        // number or whose header is its number.
                        branches = branches.Where(t => t.branch_no.Substring(0, 4) == loginBranchNo.Trim() || t.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        // 如果 isRptQuery == 0 说明是调拨单等 需要根据物流配送码追溯查询
                        if (isRptQuery == "0")
                        {
                            // Only branches whose first four characters equal the login branch
                            // number are visible.
                            branches = branches.Where(t => t.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else {
                            //如果 isRptQuery == 1 该调拨的报表 因此需要根据门店报表权限进行查询
                            IQueryable<string> data = from b in this.Repository.t_bd_branch_info where b.branch_no == loginBranchNo.Trim() select b.branch_header;
                            // Narrows the branches found so far to the login branch's
                            // header, by header prefix or branch number prefix.
                            branches = branches.Where(e => data.Contains(e.branch_header.Substring(0, 4)) || data.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // The list is pipe-separated, so "1|2" keeps only trade types "1" and "2".
                List<string> arr = contrainTradeTypes.Split('|').ToList();
                branches = branches.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes)) {
                List<string> arr = filterTradeTypes.Split('|').ToList();
                // The inner join on trimmed branch numbers keeps only branches whose trade type is
                // not in the pipe-separated filter list.
                branches = branches.Join(
                    this.Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true) && !arr.Contains(t.trade_type)),
                    q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }
            if (string.IsNullOrEmpty(queryType) == false) {
                // queryType must match the trade type exactly after trimming.
                branches = branches.Where(s=>s.trade_type == queryType.Trim());
            }
            // With no match, the left join leaves apply_branch_no and apply_branch_name null.
            var result = this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            // Each branch is joined to the branch whose number equals its apply_branch_no.
            var query_result = from t in branches
                               join l in result on t.apply_branch_no equals l.branch_no into left1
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
            // total counts every match before paging, so callers can compute the page count.
            total = query_result.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based: with pageSize 20 and pageIndex 3, 40 rows are skipped and
                // rows 41 to 60 are taken, ordered by branch number.
                query_result = query_result.OrderBy(i => i.id).Skip((pageSize.Value) * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            // The query runs here, and without paging the rows come back in no specified order.
            return query_result.ToList();
        }
    }
}
