/*
 * Filters the branch table by open status, search text, class prefix, area or login branch, and
 * trade types, then left-joins each branch to its applying branch and returns one page of DTOs.
 * All filters compose on one IQueryable, so the query runs when Count and ToList are called. The
 * out parameter total receives the count before paging.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MBAppService
    {
        #region [查询机构列表]

        public List<EVMETOR.ESHOP5.Application.Core.BranchDTO> 
            QueryBranches(
                string loginBranchNo,
                bool isArea, 
            string     areaNo, 
            string     clsNo,
            string     contrainTradeTypes,
            string     filterTradeTypes,
                string     status, 
            string     query, 
                int?       pageIndex, 
                int?       pageSize, 
                out int    total,
                string loginTradeType = "",
                string isRptQuery="0",
                string queryType=""
                )
        {
            total = 1;

            var q = this.Repository.t_bd_branch_info.AsQueryable();
            // When status is null or empty, closed branches (IsClose "1") are dropped; any other
            // status keeps them.
            if (status == null || string.IsNullOrEmpty(status))
            {
                q = q.Where(b => b.IsClose != "1");
            }
            
            
            // query, clsNo, areaNo and loginBranchNo are trimmed without a null check, so callers
            // must pass non-null strings.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()) )
            {
                q = q.Where(e => e.branch_no.Contains(query.Trim())
                          || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()) )
            {
                q = q.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            
             
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Compares the leading areaNo.Length characters of the class number, e.g. areaNo
                // "01" keeps class "0103" but not "0201".
                q = q.Where(e => e.branch_clsno.Trim().Substring(0,areaNo.Trim().Length) == areaNo.Trim());
            }
            else
            {
                // Login branch "0000" sees every branch; any other login is limited to branches
                // whose first four characters match it, e.g. login "1001" keeps "100105".
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")  // 合同企业,
                    {
                        // Trade type "1" also keeps branches whose header is the login branch.
                        q = q.Where(e => e.branch_no.Trim().Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                        
                    }
                    else
                    {
                        // 报表查询，不能只查询本机构的数据,否则，不能查询配送机构的统计查询
                        if (isRptQuery=="0")
                        {  
                            q = q.Where(e => e.branch_no.Trim().Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {
                            // branch_header stays a subquery for the login branch's header; a
                            // branch is kept when the first four characters of its header or its
                            // own number appear there.
                            var branch_header =
                             Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim())
                                .Select(b => b.branch_header);

                            q = q.Where(
                                e =>
                                    branch_header.Contains(e.branch_header.Substring(0,4))
                                    ||branch_header.Contains(e.branch_no.Substring(0,4))
                                    
                                    );
                        }
                    }
                }
             }

            
                // 限制交易类型
                if (!string.IsNullOrEmpty(contrainTradeTypes))
                {
                    // Pipe-separated whitelist, e.g. "1|3" keeps only branches with trade type "1"
                    // or "3".
                    var arr = contrainTradeTypes.Split('|').ToList();
                    q = q.Where(s => arr.Contains(s.trade_type));
                }

                if (!string.IsNullOrEmpty(filterTradeTypes))
                {
                    var arr = filterTradeTypes.Split('|').ToList();

                // Four-character branch numbers are head branches; only those whose trade type is
                // not in the exclusion list are kept.
                var headBranches= this.Repository.t_bd_branch_info.Where(t=>t.branch_no.Trim().Length==4 && !arr.Contains( t.trade_type));

                // Inner join on the first four characters, so a branch survives only when its head
                // branch passed the filter above.
                q = q.Join(headBranches, q1 => q1.branch_no.Trim().Substring(0,4), r => r.branch_no.Trim(), (q1, r) => q1);
            }

                if (!string.IsNullOrEmpty(queryType))
                {
                q = q.Where(s => s.trade_type == queryType.Trim());
            }



            //无上级机构的机构信息显示在一级
            var applyBranches = this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            // The left join keeps branches with no matching apply branch; their apply_branch_no
            // and apply_branch_name come out null.
            var cls = from t in q
                      join b in applyBranches on t.apply_branch_no equals b.branch_no into left1
                      from l1 in left1.DefaultIfEmpty()
                      select new EVMETOR.ESHOP5.Application.Core.BranchDTO
                      {
                          id = t.branch_no,
                          name = t.branch_name,
                          man = t.branch_man,
                          tel = t.branch_tel,
                          apply_branch_no = l1.branch_no,
                          apply_branch_name = l1.branch_name
                      };


            #region [分页]
            total = cls.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based: page 2 with size 20 skips 20 rows and takes 20. Without
                // both values the full list is returned unordered.
                cls = cls.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);

            }

            #endregion
            return cls.ToList();
        }
        #endregion
    }
}
