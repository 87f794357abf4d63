/*
 * Returns open branches as BranchDTO rows for a search screen. It builds one deferred Entity
 * Framework query over t_bd_branch_info, narrows it by text, class, area or login scope, and
 * trade-type lists, then left-joins each branch's apply_branch_no to its branch name. The total is
 * counted before paging, so callers get the full match count along with one page of rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RebatePlanAppService
    {
        public List<EVMETOR.ESHOP5.Application.Core.BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0", string isRptQuery = "0", string queryType = "")
        {
            var haveChild = false;
            // A chainStoreType of "2" takes the same chain-store filter path as "1".
            if (chainStoreType == "2")
            {
                haveChild = true;
                chainStoreType = "1";
            }
            total = 1;
            var slices = from b in this.Repository.t_bd_branch_info
                         where b.IsClose != "1"
                         select b;
            #region 查询参数
            // Trim is called on query, clsNo, areaNo and loginBranchNo, so these must not be null.
            // The text filter matches on either branch number or branch name.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                slices = slices.Where(e => e.branch_no.Contains(query.Trim())
                     || e.branch_name.Contains(query.Trim()));
            }

            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                slices = slices.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            // The area path is used only when isArea is set and areaNo is not blank. Otherwise the
            // login branch scope applies.
            if (isArea == true && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Keeps branches whose class number starts with the area code. For example, areaNo
                // "01" compares the first two characters, so class "0102" matches.
                slices = slices.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                // These branch numbers are loaded into memory, so the Contains checks below are
                // sent to the database as a list of values.
                var chainStoreBranches = (from e in this.Repository.t_bd_branch_info
                                          where e.trade_type == "1"
                                          select e.branch_no).ToList();
               
                #region 连锁商业 连锁门店
                switch (chainStoreType)
                {
                    case "1":
                        // Keeps branches headed by "0000" that are not trade type "1". It also
                        // drops any branch whose four-character prefix is a trade-type-1 branch
                        // number.
                        slices = from e in slices
                                 where e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4))
                                 select e;
                        break;
                    case "0":
                        // Keeps branches headed by "0000", or branches whose prefix is a
                        // trade-type-1 branch. Any other chainStoreType adds no filter here.
                        slices = from e in slices
                                 where e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4))
                                 select e;
                        break;
                }
                #endregion
            }
            else
            {
                // Login branch "0000" sees every branch. Other logins are limited to their own
                // prefix.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        // A trade-type-1 login also sees branches that name it as their header.
                        slices = from e in slices
                                 where e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim()
                                 select e;
                    }
                    else
                    {
                        if (isRptQuery == "0")
                        {
                            slices = from e in slices
                                     where e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                                     select e;
                        }
                        else
                        {
                            // This subquery yields the login branch's header. Branches are kept
                            // when their header prefix or number prefix equals that header.
                            var branch_header = from b in this.Repository.t_bd_branch_info
                                                where b.branch_no == loginBranchNo.Trim()
                                                select b.branch_header;
                            slices = from e in slices
                                     where branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4))
                                     select e;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Trade types are pipe-separated, for example "1|3".
                var arr = contrainTradeTypes.Split('|').ToList();
                slices = slices.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // The inner join on trimmed branch numbers drops branches whose trade type is in
                // the filter list.
                slices = slices.Join(this.Repository.t_bd_branch_info.Where(t => (!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4 || true) && !arr.Contains(t.trade_type)), q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }
            #endregion
            #region 增加返利方案片区查询
            if(!string.IsNullOrEmpty(queryType))
            {
               // A non-empty queryType keeps only branches of that exact trade type.
               slices = slices.Where(s=>s.trade_type == queryType.Trim());
            }
            #endregion
            #region 关联调拨单位
            var ctx = slices;
            var dic = this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            #endregion
            // This is a left join, so a branch with no matching apply_branch_no still appears,
            // with empty apply fields.
            var slices1 = from t in ctx
                          join left1 in dic on t.apply_branch_no equals left1.branch_no into grp
                          from left1 in grp.DefaultIfEmpty()
                          select new BranchDTO
                          {
                              id = t.branch_no,
                              name = t.branch_name,
                              man = t.branch_man,
                              tel = t.branch_tel,
                              apply_branch_no = left1.branch_no,
                              apply_branch_name = left1.branch_name
                          };

            total = slices1.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based. For example, pageIndex 3 with pageSize 20 skips 40 rows
                // and takes 20, ordered by id.
                return slices1.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
            }
            else
            {
                // Without both paging values, every match is returned with no explicit ordering.
                return slices1.ToList();
            }
        }
    }
}
