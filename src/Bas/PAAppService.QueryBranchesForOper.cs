/*
 * Builds a filtered, optionally paged list of open branch records from the branch table that
 * Repository exposes, returned as BranchDTO items. Filters are added step by step to one deferred
 * query: text search, class prefix, an area or login-branch scope, then trade-type include and
 * exclude lists. The filtered branches are then left-joined to the branch named in
 * apply_branch_no. total is counted before paging is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Data;
using System.Transactions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 自动调价
    /// </summary>
    public partial class PAAppService
    {

        /// <summary>
        /// 获取机构列表
        /// </summary>
        /// <param name="loginBranchNo">本部机构</param>
        /// <param name="isArea">是否按地区查询</param>
        /// <param name="areaNo">地区编码</param>
        /// <param name="clsNo">机构分类</param>
        /// <param name="contrainTradeTypes">机构类型过滤内容</param>
        /// <param name="filterTradeTypes">机构类型过滤内容</param>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <param name="currentOperId"></param>
        /// <param name="chainStoreType">连锁总部</param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0", string isRptQuery = "0", string queryType = "")
        {
            bool isHeadquarters = false;
            // A value of "2" is switched to "1", so the area filter below treats it like "1".
            if (chainStoreType == "2")
            { isHeadquarters = true; chainStoreType = "1"; }
            // Placeholder only; it is overwritten by the real count before returning.
            total = 1;
            var entries = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                entries = entries.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                entries = entries.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            //获取地区下的所有机构门店
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Prefix match on the class number, e.g. areaNo "01" keeps clsno "0102".
                entries = entries.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                // Runs at once and loads the numbers of all type-1 branches into memory, so the
                // next filters can send them as a fixed list.
                var chainStoreBranches = this.Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                switch (chainStoreType)
                {
                    case "1":
                        // For "1", keep branches headed by "0000" that are not type 1 and whose
                        // first four number characters do not belong to a type-1 branch; any other
                        // value adds no filter.
                        entries = entries.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        entries = entries.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                // A login of "0000" gets no scope filter and sees every branch that the other
                // filters keep.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        // A type-1 login sees branches whose number starts with its own number or
                        // whose header is its own number.
                        entries = entries.Where(e => (e.branch_no.Substring(0, 4) == loginBranchNo.Trim()) || (e.branch_header == loginBranchNo.Trim()));
                    }
                    else
                    {
                        if (isRptQuery == "0")
                        {
                            entries = entries.Where(e => (e.branch_no.Substring(0, 4) == loginBranchNo.Trim()));
                        }
                        else
                        {
                            // Stays a subquery that yields the login branch's header; it is not
                            // run on its own.
                            var grant = this.Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header);
                            // Keeps branches whose header or number begins with four characters
                            // equal to the login branch's header.
                            entries = entries.Where(e => grant.Contains(e.branch_header.Substring(0, 4)) || grant.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Pipe-separated list, e.g. "1|3" keeps trade types 1 and 3 only.
                var arr = contrainTradeTypes.Split('|').ToList();
                entries = entries.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                var over = this.Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true) && !arr.Contains(t.trade_type));
                // Exclusion is done by joining on trimmed branch numbers with branches whose trade
                // type is not in the list.
                entries = entries.Join(over, q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }
            if (!string.IsNullOrEmpty(queryType))
            {
                entries = entries.Where(s => s.trade_type == queryType.Trim());
            }
            // Left join, so when no branch matches apply_branch_no, the apply fields come back
            // null.
            var all = from l2 in entries
                      join b in this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null)
                      on l2.apply_branch_no equals b.branch_no into left1
                      from l1 in left1.DefaultIfEmpty()
                      select new BranchDTO
                      {
                          id = l2.branch_no,
                          name = l2.branch_name,
                          man = l2.branch_man,
                          tel = l2.branch_tel,
                          apply_branch_no = l1.branch_no,
                          apply_branch_name = l1.branch_name,
                      };

            // Counts every match before paging, so callers get the full total.
            total = all.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based: page 3 with size 20 skips 40 and takes 20; ordering by id
                // is applied only when paging.
                all = all.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            // The query is executed only here.
            return all.ToList();
        }
    }
}
