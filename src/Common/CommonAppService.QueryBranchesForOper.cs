/*
 * Builds the list of open branches an operator may choose from, as branch DTOs that also carry
 * each branch's applying branch. The query starts from every branch not marked closed and narrows
 * it by search text and class prefix. It then applies scoping rules that depend on the operator,
 * the login branch and its trade type, an area, and a system switch. Trade-type filters come last,
 * followed by the join and paging. The total is taken before paging.
 */
using EVMETOR.ESHOP5.Application.Core;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes,  string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0", string isRptQuery = "0", string queryType = "")
        {
            // A chain store type of "2" is recorded in the flag and then treated as "1".
            bool flage = false;
            if (chainStoreType == "2")
            {
                flage = true;
                chainStoreType = "1";
            }

            #region 查询条件
            total = 1;
            var branches = from b in this.Repository.t_bd_branch_info
                           where b.IsClose != "1"
                           select b;
            // query and clsNo must not be null, because Trim is called on them before the
            // emptiness check.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))    // 查询条件
            {
                // Matches on branch number or name, so "01" keeps a branch numbered "0012".
                branches = branches.Where(e=> e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }

            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))    // 查询条件
            {
                // Keeps branches whose class starts with clsNo, so "01" keeps classes "0101" and
                // "0102".
                branches = branches.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            // True when any system row sets Look_Other_Stock to "1". It widens the scope in the
            // area and store branches below.
            var sys_branch_right =
                      this.Repository.t_sys_system.Where(x => x.sys_var_id == "Look_Other_Stock"
                      && x.sys_var_value == "1").Count() > 0;

            bool o_grant_flag = this._operGrant.SuperGrant_flag(currentOperId);
            string branch_header = Gvar.BranchHeader;
            #endregion

            // Operator "1001" skips every scoping rule and sees all branches left by the earlier
            // filters.
            if (currentOperId != "1001")
            {
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                {
                    // With the switch on, an area sees all branches under header "0000" that are
                    // not trade type "1". Otherwise it sees branches whose class starts with the
                    // area, so area "02" keeps class "0203".
                    if (sys_branch_right)
                        branches = branches.Where(e => e.branch_header == "0000" && e.trade_type != "1");
                    else
                        branches = branches.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim() && e.trade_type != "1");
                }
                else
                {
                    if (loginBranchNo == "0000")  // 总部登录
                    {
                        // At head office, only operators without super grant are limited, to
                        // non-type-"1" branches under "0000".
                        if (!o_grant_flag)
                        {
                            branches = branches.Where(e => e.branch_header == "0000" && e.trade_type != "1");
                        }
                    }
                    else   // 三级门店 前4码相同
                    {
                        if (loginTradeType == "1")
                        {
                            // A type "1" login sees branches whose first four characters equal its
                            // number, or whose header is its number.
                            branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo || e.branch_header == loginBranchNo);
                        }
                        else
                        {
                            // With the switch on, the global branch header decides the scope
                            // instead of the login branch. Otherwise only branches sharing the
                            // login branch's first four characters remain.
                            if (sys_branch_right)
                            {
                                if (branch_header != "0000")
                                {
                                    branches = branches.Where(e => e.branch_header == branch_header && e.branch_no.Substring(0, 4) != branch_header);
                                }
                                else
                                {
                                    branches = branches.Where(e => e.branch_header == "0000" && e.trade_type != "1");
                                }
                            }
                            else
                                branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                //门店类型
                var arr = contrainTradeTypes.Split('|').ToList();
                // contrainTradeTypes is a pipe-separated list, so "0|2" keeps trade types 0 and 2
                // only.
                branches = branches.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                // The join keeps a branch only if a branch with the same trimmed number has a
                // trade type outside this list, so "1" drops type-1 branches.
                var arr = filterTradeTypes.Split('|').ToList();
                //门店类型
                branches = from q1 in branches
                           join r in (from t in this.Repository.t_bd_branch_info
                                      where (!(contrainTradeTypes.Contains("5")) && t.branch_no.Trim().Length == 4 || true)
                                          && !arr.Contains(t.trade_type)
                                      select t) on q1.branch_no.Trim() equals r.branch_no.Trim()
                           select q1;
            }

            if (!string.IsNullOrEmpty(queryType))
            {
                // queryType narrows the result to one exact trade type.
                branches = branches.Where(s => s.trade_type == queryType.Trim());
            }

            #region
            var 配送中心相关门店 = from s in this.Repository.t_bd_branch_info
                         where s.branch_no != ""
                             && s.branch_no != null
                         select s;

            // Left join on apply_branch_no, so branches with no matching applying branch are still
            // returned, with null apply fields.
            var result = from t in branches
                        join b in 配送中心相关门店 on t.apply_branch_no equals b.branch_no
                        into left1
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
            #endregion

            // Counts every match before paging, so the caller gets the full size.
            total = result.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based: page 3 of size 20 skips 40 and takes 20. Ordering by
                // branch number keeps the pages stable. If either value is missing, the whole list
                // is returned unordered.
                result = result.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return result.ToList();
        }

    }
}
