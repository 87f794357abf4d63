/*
 * Builds a filtered, optionally paged list of open branches, starting from every branch not marked
 * closed and narrowing one deferred query step by step. Text search and a class prefix come first.
 * Next comes either an area filter or scope rules based on the login branch, its trade type and
 * two system settings. Trade-type include and exclude lists follow, and each remaining branch is
 * then paired with the branch named in its apply number.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class USAppService
    {
        /// <summary>
        /// Trade-type lists are pipe-separated, e.g. "1|5", and pageIndex counts from one. In the
        /// chain-store switches below, chainStoreType "1" keeps head-office-headed branches that
        /// are neither chain stores nor under one, "0" keeps head-office-headed branches plus those
        /// under a chain store, and any other value adds no filter.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0")
        {
            // Both settings come back as strings and are only compared to "1" or "0" below.
            var adm_customer_type= _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3", true);
            var WholesaleDirect = _sysSetSrv.GetSystemValByVarId("hq_wholesale","0", true);

            total = 1;

            var branches = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");

            // query.Trim() is called unguarded, so a null query throws; the same holds for clsNo
            // and areaNo.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                branches = branches.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }

            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // Prefix match, so clsNo "01" keeps class "01" and any class starting with it,
                // such as "0102".
                branches = branches.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }


            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Compares the leading areaNo-length characters of the class number, a prefix test
                // on the area code.
                branches = branches.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                // Numbers of trade-type "1" branches are loaded into memory; a branch counts as
                // under one when its first four characters equal such a number.
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                switch (chainStoreType)
                {
                    case "1":
                        branches = branches.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        branches = branches.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    default:

                        break;
                }
            }
            else
            {
                // A login other than "0000" sees only branches whose first four characters match
                // it, e.g. login "0102" sees "0102" and "010201".
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1" && adm_customer_type == "1" && WholesaleDirect == "1")
                    {
                        // With trade type "1" and both settings "1", branches whose header is the
                        // login branch are added too.
                        branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                   
                }
                else
                {
                    // Operator "1001" skips the chain-store filter.
                    if ((currentOperId) != "1001")
                    {
                        var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                branches = branches.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                branches = branches.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            default:

                                break;
                        }
                    }

                    if (WholesaleDirect == "0")
                    {
                        branches = branches.Where(t => t.branch_no.StartsWith(loginBranchNo));
                    }
                }
            }


            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // "1|5" splits to ["1","5"]; list Contains matches whole values, not substrings.
                var arr = contrainTradeTypes.Split('|').ToList();
                branches = branches.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // Keeps a candidate only when a branch with the same trimmed number has a trade
                // type outside the excluded list.
                branches = (from q1 in branches
                            join f in Repository.t_bd_branch_info.Where(t => ((contrainTradeTypes.Contains("5") == false && t.branch_no.Trim().Length == 4) || true) && arr.Contains(t.trade_type) == false)
                            on q1.branch_no.Trim() equals f.branch_no.Trim()
                            select q1);
            }

            // Only rows with a non-empty number can serve as the apply branch.
            var query2 = from s in Repository.t_bd_branch_info
                         where s.branch_no != "" && s.branch_no != null
                         select s;

            // Left join, so branches with no matching parent still come back with null apply
            // fields.
            var r= from t in branches
                    join b in query2
                    on t.apply_branch_no equals b.branch_no into left1
                    from l1 in left1.DefaultIfEmpty()
                    select new BranchDTO()
                    {
                        id = t.branch_no,
                        name = t.branch_name,
                        man = t.branch_man,
                        tel = t.branch_tel,
                        apply_branch_no = l1.branch_no,
                        apply_branch_name = l1.branch_name
                    };
            // Counted before paging, so total is the full match count.
            total = r.Count();
            if (pageIndex != null && pageSize != null)
            {
                // Page 2 of size 20 skips 20 and takes 20; ordering by id keeps pages consistent.
                r = r.OrderBy(i => i.id).Skip((int)pageSize * ((int)pageIndex - 1)).Take((int)pageSize);
            }

            return r.ToList();
        }
    }
}
