/*
 * Looks up open branches whose branch number contains a search text and returns them as BranchDTO
 * rows, each with the branch it applied under. A query over t_bd_branch_info is narrowed step by
 * step: by area and chain-store type when an area is given, otherwise by the caller's branch
 * number and operator, then by included and excluded trade types. A left join against the same
 * table fills the apply fields. The query runs once, at the final ToList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService
    {
		/// <summary>
        /// 续单状态查询配送店
        /// </summary>
        /// <param name="id">查询条件</param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            var id1 = id;
            var filterTradeType1 = filterTradeType;
            var branchNo1 = branchNo;
            var areaNo1 = areaNo;

            var isAllowContinueBillSalesmanDatum = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3", true);

            // A blank search text returns null rather than an empty list; a null id throws here
            // because Trim is called on it.
            if (string.IsNullOrEmpty(id1.Trim()))
                return null;
            var query = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id1.Trim()));
            if (isArea && !string.IsNullOrEmpty(areaNo1.Trim()))
            {
                query = query.Where(b => b.branch_clsno == areaNo1.Trim());
                // Numbers of all trade-type-1 branches are loaded into memory so the first four
                // characters of other branch numbers can be checked against them.
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                switch (chainStoreType)
                {
                    case "1":
                        // Keeps header-0000 branches that are not trade type 1 and whose prefix is
                        // no trade-type-1 branch; e.g. "000105" is dropped if "0001" is one.
                        query = query.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        // Any chainStoreType other than "1" or "0" leaves the query without this
                        // filter.
                        query = query.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                // A caller branch other than 0000 is limited to branches whose first four
                // characters equal its own number.
                if (branchNo1.Trim() != "0000")
                {
                    if (loginTradeType == "1" && isAllowContinueBillSalesmanDatum == "1")
                    {
                        query = query.Where(b => b.branch_no.Substring(0, 4) == branchNo1.Trim() || b.branch_header == branchNo1.Trim());
                    }
                    else
                    {
                        query = query.Where(b => b.branch_no.Substring(0, 4) == branchNo1.Trim());
                    }
                }
                else
                {
                    // At branch 0000, operator 1001 keeps every match; others get the same
                    // chain-store filter as the area path.
                    if (currentOperId != "1001")
                    {
                        var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                query = query.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                query = query.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;

                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(tradeType))
            {
                // Trade types are pipe-separated, e.g. "1|3" keeps only types 1 and 3.
                var arr = tradeType.Split('|').ToList();
                query = query.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeType1))
            {
                var arr = filterTradeType1.Split('|').ToList();
                // The join keeps a row only when a branch with the same trimmed number has a trade
                // type outside the exclusion list.
                query = query.Join(Repository.t_bd_branch_info.Where(t => ((!filterTradeType1.Contains("5") && t.branch_no.Trim().Length == 4) || true) && !arr.Contains(t.trade_type)),
                    q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);

            }

            // GroupJoin plus DefaultIfEmpty makes a left join, so branches with no matching apply
            // branch still appear.
            var a = query.GroupJoin(Repository.t_bd_branch_info.Where(s => (s.branch_no != "" && s.branch_no != null)), p => p.apply_branch_no, b => b.branch_no, (p, left1) => new
            {
                p, left1
            }).SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO
            {
                id = h.p.branch_no,
                name = h.p.branch_name,
                man = h.p.branch_man,
                tel = h.p.branch_tel,
                apply_branch_no = l1.branch_no,
                apply_branch_name = l1.branch_name
            });
            return a.ToList();
        }
    }
}
