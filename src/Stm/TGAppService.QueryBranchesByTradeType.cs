/*
 * Builds a deferred query over open branch records and narrows it in steps: keyword, class prefix,
 * then area with chain-store mode or the login branch's scope, then trade-type include and exclude
 * lists and an exact trade type. Each branch is then left-joined to the branch named in its
 * apply_branch_no and projected to BranchDTO. The whole result is counted into total, then paged
 * when both page values are given. The database is hit for the trade-type-1 number list, the count
 * and the final list; each Where only composes the query.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class TGAppService
    {
        /// <summary>
        /// query and clsNo are trimmed unconditionally, so they must not be null. areaNo is trimmed
        /// only when isArea is true, and loginBranchNo only when isArea is false.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0" , string isRptQuery = "0", string queryType = "")
        {
            // Mode "2" is handled exactly like mode "1".
            if (chainStoreType == "2")
            {
                chainStoreType = "1";
            }

            // Overwritten by the real count before returning.
            total = 1;
            /*匹配多方条件查询分公司门店信息*/
            var dbSet = Repository.t_bd_branch_info.Where(e => e.IsClose != "1");

            #region 1. 如果前段传入的查询条件(门店名称或门店编号)不为null
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // Substring match on number or name, so "01" matches "0101" and any name
                // containing "01".
                dbSet = dbSet.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            #endregion
            #region 按门店分类筛选
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // Keeps branches whose class code begins with clsNo.
                dbSet = dbSet.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            #endregion

            #region isArea 是为了支持省市区分配关系
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                #region 查询省市区
                #region List<t_bd_branch_info>

                // A prefix test on branch_clsno: areaNo "0102" keeps class codes starting with
                // "0102".
                dbSet = dbSet.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                // Runs at once and materializes the numbers of all trade-type-1 branches, closed
                // ones included.
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();

                #endregion
                #region 查询方式判断

                // The first four characters of a branch number are checked against that list. Any
                // mode other than "0" or "1" adds no filter.
                switch (chainStoreType)
                {
                    case "1":

                        // Headquarters-headed branches that are neither trade type 1 nor under a
                        // trade-type-1 prefix.
                        dbSet = dbSet.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !(chainStoreBranches.Contains(e.branch_no.Substring(0, 4))));
                        break;
                    case "0":

                        // Headquarters-headed branches, or any branch under a trade-type-1 prefix.
                        dbSet = dbSet.Where(e => e.branch_header == "0000" || (chainStoreBranches.Contains(e.branch_no.Substring(0, 4))));
                        break;
                }
                #endregion

                #endregion
            }
            else
            {
                #region 查询当前连锁总公司的门店下级连锁分公司（同时也会显示总公司）
                // A login of "0000" adds no scope filter.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        // Branches whose number starts with the login number, or whose header is
                        // the login branch.
                        dbSet = dbSet.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        #region 分公司全部订货
                        if (isRptQuery == "0")
                        {
                            // Only numbers starting with the login number, e.g. login "0101" keeps
                            // "0101001".
                            dbSet = dbSet.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        #endregion
                        else
                        {
                            #region
                            //分公司查询只有一个计算使用结果，单独定义                            
                            var branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header);
                            // branch_header is a composed subquery, not a list. A row passes when
                            // the first four characters of its header or of its number equal the
                            // login branch's header.
                            dbSet = dbSet.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
                            #endregion
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region 如果将门店与业态进行关联
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Pipe-separated, e.g. "1|5" keeps trade types 1 and 5.
                var arr = contrainTradeTypes.Split('|').ToList();

                dbSet = dbSet.Where(s => arr.Contains(s.trade_type));
            }
            #endregion
            #region 覆盖上述业态查找条件存在的情况
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();

                // Branches, closed ones included, whose trade type is not in the exclusion list.
                var filtered = Repository.t_bd_branch_info.Where(
                            t => ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true)
                            && !arr.Contains(t.trade_type)// 过滤业态
                        );
                // Inner join on trimmed number drops branches absent from that set.
                dbSet = dbSet.Join(filtered, q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }
            #endregion

            #region 如果查询类型存在  queryType    
            if (!string.IsNullOrEmpty(queryType))
            {
                // Exact match on the trimmed trade type.
                dbSet = dbSet.Where(s => s.trade_type == queryType.Trim());
            }
            #endregion
            #region 关联申请门店
            // Left join: branches with no matching applying branch are kept, without apply values.
            var ctx = dbSet.GroupJoin(Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null)
                                , t => t.apply_branch_no, b => b.branch_no
                                , (t, left1) => new { t = t, left1 = left1 })
                    .SelectMany(branchGroup => branchGroup.left1.DefaultIfEmpty(), (branchGroup, l1) => new BranchDTO
                        {
                            id = branchGroup.t.branch_no,
                            name = branchGroup.t.branch_name,
                            man = branchGroup.t.branch_man,
                            tel = branchGroup.t.branch_tel,
                            apply_branch_no = l1.branch_no,
                            apply_branch_name = l1.branch_name
                        });
            #endregion

            #region pageIndex取代 pageindex的大小写不一致
            // Counted before paging, so total is the full match count.
            total = ctx.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based: page 3 of size 20 skips 40 and takes 20. Ordering by id
                // keeps pages consistent.
                ctx = ctx.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            #endregion

            // Without both paging values the whole result is returned unordered.
            return ctx.ToList();
        }
    }
}
