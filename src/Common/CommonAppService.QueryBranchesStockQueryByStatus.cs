/*
 * Builds a filtered, optionally paged list of branches for stock queries. Filters are stacked on
 * one IQueryable, so nothing runs until Count and ToList at the end. Which branches are visible
 * depends on the area flag, the login branch and the Look_Other_Stock system setting. Each branch
 * is then left-joined to its apply branch and projected into BranchDTO, and total is set to the
 * unpaged count.
 */
namespace EVMETOR.ESHOP5.Application.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Entity;

    public partial class CommonAppService
    {
        public List<BranchDTO> QueryBranchesStockQuery(string loginBranchNo, bool isBranchLeague, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string status, string query, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            IQueryable<t_bd_branch_info> t_bd_branch_infos = Repository.t_bd_branch_info.AsQueryable();
            // Any non-empty status only drops branches whose IsClose is "1"; the value itself is
            // never compared.
            if (status != null && !string.IsNullOrEmpty(status))
            {
                t_bd_branch_infos = t_bd_branch_infos.Where(b => b.IsClose != "1");
            }
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                t_bd_branch_infos = t_bd_branch_infos.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                t_bd_branch_infos = t_bd_branch_infos.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            if (isArea && !string.IsNullOrEmpty((areaNo.Trim())))
            {
                // The first areaNo.Length characters of the class number must equal the area code,
                // so area "01" keeps class "0102".
                t_bd_branch_infos = t_bd_branch_infos.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim() && e.branch_header == "0000" && e.trade_type != "1");
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    // When Look_Other_Stock is "1", a league login sees branches with its prefix
                    // or headed by it, and other logins see headquarters-headed branches outside
                    // the "0000" prefix; without the setting only the login's own prefix remains.
                    if (Repository.t_sys_system.Where(x => x.sys_var_id == "Look_Other_Stock" && x.sys_var_value == "1").ToList().Count() > 0)
                    {
                        if (isBranchLeague)
                        {
                            t_bd_branch_infos = t_bd_branch_infos.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header==loginBranchNo.Trim());
                        }
                        else
                        {
                            t_bd_branch_infos = t_bd_branch_infos.Where(e => e.branch_header == "0000" && e.branch_no.Substring(0, 4) != "0000");	
                        }
                    }
                    else
                    {
                        t_bd_branch_infos = t_bd_branch_infos.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    // Login "0000" sees branches headed by "0000" whose trade type is not "1".
                    t_bd_branch_infos = t_bd_branch_infos.Where(e => e.branch_header == "0000" && e.trade_type != "1");
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Codes are pipe-separated, so "2|3" becomes ["2","3"].
                List<string> arr = contrainTradeTypes.Split('|').ToList();
                t_bd_branch_infos = t_bd_branch_infos.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                List<string> arr = filterTradeTypes.Split('|').ToList();
                // A branch stays only when the four-character branch equal to its first four
                // characters has a trade type outside the list, so "000105" needs a branch "0001"
                // whose type is not excluded.
                t_bd_branch_infos = t_bd_branch_infos.Join(Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length==4 && !arr.Contains(t.trade_type)),q1 => q1.branch_no.Trim().Substring(0,4),r => r.branch_no.Trim(),
(q1,r) => q1);
            }

            // GroupJoin with DefaultIfEmpty acts as a left outer join, so branches without a
            // matching apply branch are still returned.
            var t_bd_branch_infoJoin = t_bd_branch_infos.GroupJoin(Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null), b => b.apply_branch_no, b => b.branch_no,
(t, left1) => new {
t = t,
left1 = left1
}).SelectMany(joined => joined.left1.DefaultIfEmpty(), (joined, l1) => new BranchDTO{
id = joined.t.branch_no,
name = joined.t.branch_name,
man = joined.t.branch_man,
tel = joined.t.branch_tel,
apply_branch_no =  l1.branch_no,
apply_branch_name = l1.branch_name
});
            // Counting before paging makes total reflect all matches.
            total = t_bd_branch_infoJoin.Count();
            // Pages are 1-based: page 3 of size 20 skips 40 rows and takes 20, ordered by branch
            // number.
            if (pageIndex.HasValue && pageSize.HasValue) t_bd_branch_infoJoin = t_bd_branch_infoJoin.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            return t_bd_branch_infoJoin.ToList();
        }
    }
}
