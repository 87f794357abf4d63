/*
 * Finds open branches (IsClose not "1") for transfer-out selection and returns them as BranchDTOs.
 * It builds a single deferred query and narrows it step by step: by keyword and class code, then
 * by area or login-branch scope, then by included trade types, excluded trade types and an exact
 * trade type. It then left-joins each branch to its apply branch, counts the rows into total and
 * pages them if asked. Only the chain-store number list is read from the database before the final
 * count and ToList.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 调入调出
    /// </summary>
    public partial class MIAppService

    {
        /// <summary>
        ///调出分店海鼎查询
        /// </summary>
        /// <param name="loginBranchNo"></param> 
        /// <param name="loginTradeType"></param> 
        /// <param name="isArea"></param> 
        /// <param name="areaNo"></param> 
        /// <param name="clsNo"></param>
        /// <param name="contrainTradeTypes">约束的分店类型</param>
        /// <param name="filterTradeTypes">过滤的分店类型</param>
        /// <param name="query"></param> 
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId,
            string chainStoreType = "0", string isRptQuery = "0", string queryType = "")//是否报表查询
        {
            var query_type = false;
            // A chainStoreType of "2" is turned into "1" here, so the switch below applies the "1"
            // rule to it.
            if (chainStoreType == "2")
            {
                query_type = true;
                chainStoreType = "1";
            }
            // The count at the end replaces this value.
            total = 1;

            IQueryable<t_bd_branch_info> q = from b in Repository.t_bd_branch_info where b.IsClose != "1" select b;

            #region 通用条件.

            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                q = q.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                q = q.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            #endregion

            if (isArea && (!string.IsNullOrEmpty(areaNo.Trim())))
            {

                // Compares the leading areaNo.Length characters of the class code, so areaNo "01"
                // matches class code "0102".
                q = q.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());

                // Loaded into memory as the numbers of branches with trade_type "1". Below they
                // are compared with the first four characters of branch_no, so a branch whose
                // prefix is a chain store's number counts as under that store.
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();

                switch (chainStoreType)
                {
                    case "1":
                        // Keeps head-office-owned branches that are neither chain stores nor under
                        // one. Any chainStoreType other than "1" or "0" adds no filter.
                        q = q.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        q = q.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));//显示总部
                        break;
                }
            }
            else
            {
                // A login branch of "0000" gets no scope filter and sees every branch left after
                // the other filters.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")//当登陆店铺类型为连锁门店
                    {
                        // A chain-store login sees branches whose number starts with its own or
                        // whose header is itself.
                        q = q.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else//其余类型
                    {
                        #region 调拨报表查询
                        if (isRptQuery == "0")
                        {

                            q = q.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {
                            // This stays an unexecuted subquery holding the login branch's header.
                            // A branch is kept when the first four characters of its header or
                            // number equal that header.
                            var branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header);
                            q = q.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
                        }
                        #endregion
                    }
                }
            }

            #region 类型约束查询

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Pipe-separated, so "1|3" keeps only trade types 1 and 3.
                var arr = contrainTradeTypes.Split('|').ToList();
                q = q.Where(s => arr.Contains(s.trade_type));
            }

            #endregion       

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // The inner join on trimmed branch_no keeps only branches whose own trade_type is
                // not in the excluded list, so "5" drops type-5 branches.
                var filterBranches = Repository.t_bd_branch_info.Where(t => (!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4 || true) && !arr.Contains(t.trade_type));
                q = q.Join(filterBranches, q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }



            #region
            if (!string.IsNullOrEmpty(queryType))
            {
                q = q.Where(s => s.trade_type == queryType.Trim());
            }
            #endregion
            var _others = Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            // GroupJoin with DefaultIfEmpty makes a left join. Branches with no matching apply
            // branch still appear, with null apply_branch_no and apply_branch_name.
            var _a_query = q.GroupJoin(_others,
                t => t.apply_branch_no,
                b => b.branch_no,
                (t, left1) => new { t, left1 })
                .SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO()
                {

                    id = h.t.branch_no,

                    name = h.t.branch_name,

                    man = h.t.branch_man,

                    tel = h.t.branch_tel,

                    apply_branch_no = l1.branch_no,

                    apply_branch_name = l1.branch_name
                });

            // Counted before paging, so total is the full match count and not the size of one
            // page.
            total = _a_query.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex starts at 1: with pageIndex 3 and pageSize 20, 40 rows are skipped.
                // Ordering by id keeps the pages consistent. Without both values, every row is
                // returned unordered.
                _a_query = _a_query.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1))
                .Take(pageSize.Value);

            }

            return _a_query.ToList();
        }
    }
}
