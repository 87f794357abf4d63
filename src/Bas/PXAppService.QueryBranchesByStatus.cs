/*
 * Builds a filtered, optionally paged list of branch records as BranchDTO objects. A single
 * IQueryable over the branch table is narrowed step by step by close status, text search, class
 * prefix, area or login-branch scope, and trade types. It is then left-joined back to the branch
 * table on apply_branch_no to add the applying branch. The count is taken before paging, so total
 * covers all matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService
    {
        public List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes,
            string status, string query, int? pageIndex, int? pageSize, out int total, string loginTradeType = "",string isRptQuery="0",string queryType="")
        {
            total = 1;

            IQueryable<t_bd_branch_info> q = Repository.t_bd_branch_info.AsQueryable();
            // A null or empty status keeps only branches whose IsClose is not "1". Any other
            // status value keeps closed branches too and is not used further.
            if (status == null || string.IsNullOrEmpty(status))
            {
                q = q.Where(b => b.IsClose != "1");
            }            
            //终端编码和终端名称与查询条件是否匹配
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // query, clsNo, areaNo and loginBranchNo must not be null, because Trim is called
                // on them directly.
                q = q.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                q = q.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Keeps branches whose trimmed class code begins with areaNo, e.g. areaNo "01"
                // matches "0105".
                q = q.Where(e => e.branch_clsno.Trim().Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            }
            else
            {
                // The login branch "0000" skips this scoping and sees every branch that passed the
                // earlier filters.
                if (loginBranchNo.Trim() != "0000")
                {
                    //终端部部长可查看行级资料
                    if (loginTradeType == "1")
                    {
                        // Matches branches whose number starts with the login branch, e.g. login
                        // "1001" matches "100105", plus branches headed by it.
                        q = q.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                            || e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        //增加查询条件--终端打印联系单功能使用
                        if (isRptQuery == "0")
                        {
                            q = q.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else 
                        {
                            //在协助门铺可以调用本门铺的功能
                            var branch_header = Repository.t_bd_branch_info.Where(b=>b.branch_no==loginBranchNo.Trim()).Select(b=>b.branch_header);
                            // branch_header is a subquery of the login branch's header values. A
                            // branch matches when its header's or its own number's first four
                            // characters appear there.
                            q = q.Where(
                                e=> branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0,4))
                                );
                        }
                                             
                    }
                    
                }
            }

            
            //限制可以选择的交易类型
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // A pipe-separated list such as "1|3" becomes ["1","3"], and only those trade
                // types are kept.
                System.Collections.Generic.List<string> arr = contrainTradeTypes.Split('|').ToList();
                q = q.Where(s => arr.Contains(s.trade_type));
            }

            //过滤在交易类型中的门店
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                List<string> arr = filterTradeTypes.Split('|').ToList();
                // Head branches have four-character numbers and a trade type outside the list. The
                // inner join drops any branch whose first four characters match no such head.
                var headBranches = Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type));

                q = q.Join(headBranches,
                           q1 => q1.branch_no.Trim().Substring(0, 4), r => r.branch_no.Trim(),
                            (q1, r) => q1
                          );
            }

            //过滤交易类型
            if (!string.IsNullOrEmpty(queryType))
            {
                q = q.Where(s => s.trade_type == queryType.Trim());
            }

                // Left join: when apply_branch_no matches no branch, apply_branch_no and
                // apply_branch_name come back null.
                var q2 = from t in q
                         join b in Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null) on t.apply_branch_no equals b.branch_no into left1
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

            total = q2.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based, e.g. pageIndex 3 with pageSize 20 skips 40 rows and takes
                // 20. Entity Framework needs the OrderBy before Skip.
                q2 = q2.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return q2.ToList();
        }
    }
}
