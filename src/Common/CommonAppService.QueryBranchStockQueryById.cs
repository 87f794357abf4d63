/*
 * Builds the list of open branches whose number contains the given id, then narrows it by area, by
 * the caller's branch and the Look_Other_Stock system setting, and by included or excluded trade
 * types. Each filter only extends a deferred query, so the database runs one combined query at the
 * final ToList. Each result is paired with its apply branch, if any.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        /// <summary>
        /// 根据门店树ID查询门店
        /// </summary>
        public List<BranchDTO> QueryBranchStockQueryById(string id, bool isBranchLeague, string tradeType, string filterTradeType,
                                                        string clsNo, string branchNo, bool isArea, string areaNo)
        {
            // A blank or whitespace id returns null, not an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;
            var queUserOrgin = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));
            // Area mode takes priority over the branch rules: only head-level branches (header
            // "0000") in that class, excluding trade type "1".
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                queUserOrgin = queUserOrgin.Where(b => b.branch_clsno == areaNo.Trim() && b.branch_header == "0000" && b.trade_type != "1");
            }
            else
            {
                // Branch "0000" sees head-level branches except trade type "1"; any other branch
                // is filtered according to the Look_Other_Stock setting.
                if (branchNo.Trim() != "0000")
                {
                    var isLookOtherStock = Repository.t_sys_system.Where(x => x.sys_var_id == "Look_Other_Stock" && x.sys_var_value == "1").ToList();
                    if (isLookOtherStock.Count > 0)
                    {
                        if (isBranchLeague)
                        {
                            // A league caller sees branches whose first four characters match its
                            // number or whose header is its number, e.g. caller "0101" sees
                            // "010102".
                            queUserOrgin = queUserOrgin.Where(e => e.branch_no.Substring(0, 4) == branchNo.Trim() || e.branch_header == branchNo.Trim());
                        }
                        else
                        {
                            // Non-league callers see head-level branches not starting with "0000".
                            queUserOrgin = queUserOrgin.Where(e => e.branch_header == "0000" && e.branch_no.Substring(0, 4) != "0000");
                        }
                    }
                    else
                        queUserOrgin = queUserOrgin.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim());
                }
                else
                {
                    queUserOrgin = queUserOrgin.Where(e => e.branch_header == "0000" && e.trade_type != "1");
                }
            }
            // 只显示选择业务类型
            if (!string.IsNullOrEmpty(tradeType))
            {
                // The list is '|'-separated, e.g. "2|5" keeps only types "2" and "5".
                var arr = tradeType.Split('|').ToList();
                queUserOrgin = queUserOrgin.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                queUserOrgin = queUserOrgin.Where(s => !arr.Contains(s.trade_type));
            }
            // 含网销总店，显示下面的网销分店
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                // The check is a substring match, so "15" also triggers it. A branch is kept only
                // if its first four characters name a branch whose type is not "8", "5" or "6".
                queUserOrgin = queUserOrgin.Join(Repository.t_bd_branch_info, b => b.branch_no.Substring(0, 4), b1 => b1.branch_no, (b, b1) => new { b, b1 }).Where(j => j.b1.trade_type != "8" && j.b1.trade_type != "5" && j.b1.trade_type != "6").OrderBy(j => j.b.branch_no).Select(j => j.b);
            }
            // This is a left join, so apply_branch_no and apply_branch_name stay null when no
            // branch matches.
            var queryRe1 = queUserOrgin.GroupJoin(Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null), p => p.apply_branch_no, b => b.branch_no,
                                (p, left1) => new { p, left1 })
                                .SelectMany(t => t.left1.DefaultIfEmpty(), (t, l1) => new BranchDTO
                                {
                                    id = t.p.branch_no,
                                    name = t.p.branch_name,
                                    man = t.p.branch_man,
                                    tel = t.p.branch_tel,
                                    apply_branch_no = l1.branch_no,
                                    apply_branch_name = l1.branch_name
                                });
            List<BranchDTO> dataList = queryRe1.ToList();
            return dataList;
        }
    }
}
