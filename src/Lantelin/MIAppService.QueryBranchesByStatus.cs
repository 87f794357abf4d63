/*
 * Builds a filtered, optionally paged list of branch records for a logged-in branch and returns it
 * with the total match count. One query over the branch table is narrowed step by step: by status,
 * search text, class prefix, then by area or by the login branch's visibility scope, and finally
 * by trade type. The result is left-joined back to the branch table to attach each row's applying
 * branch. Nothing runs against the store until the count and the final ToList.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 分拨配发
    /// </summary>
    public partial class MIAppService
    {

        /// <summary>
        /// 分店列表查询
        /// </summary>
        /// <param name="loginBranchNo">登录机构编码</param>
        /// <param name="status">状态</param>
        /// <param name="query">查询参数</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="total">总条数</param>
        /// <param name="isRptQuery">报表查询标识</param>
        /// <returns>分店列表</returns>
        public List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea,string areaNo, string clsNo
            ,string contrainTradeTypes,string filterTradeTypes, string status
            , string query, int? pageIndex, int? pageSize, out int total, string loginTradeType = "", string isRptQuery = "0",string queryType="")
        {
            // The filters below call Trim on loginBranchNo, areaNo, clsNo and query, so callers
            // must pass non-null strings for all four.
            var args = new { loginBranchNo = loginBranchNo, areaNo = areaNo,clsNo=clsNo,query=query,queryType=queryType };

            total = 1;
            var branches = Repository.t_bd_branch_info.AsQueryable();
            // The status value itself is never compared: an empty status hides closed branches,
            // and any non-empty status keeps them.
            if (status == null || string.IsNullOrEmpty(status))
            {
                branches = branches.Where(b => b.IsClose != "1");
            }
            if (!string.IsNullOrEmpty(args.query.Trim()) && !string.IsNullOrWhiteSpace(args.query.Trim()))
            {
                // Search text matches anywhere in either the branch number or the branch name.
                branches = branches.Where(e => e.branch_no.Contains(args.query.Trim()) || e.branch_name.Contains(args.query.Trim()));
            }

            if (!string.IsNullOrEmpty(args.clsNo.Trim()) && !string.IsNullOrWhiteSpace(args.clsNo.Trim()))
            {
                // The class filter keeps branches whose class code begins with clsNo.
                branches = branches.Where(e => e.branch_clsno.StartsWith(args.clsNo.Trim()));
            }

            // 大区
            if (isArea && !string.IsNullOrEmpty(args.areaNo.Trim()))
            {
                // This is a prefix test on the class code. For example, areaNo "01" keeps class
                // code "0105".
                branches = branches.Where(e => e.branch_clsno.Substring(0, args.areaNo.Trim().Length) == args.areaNo.Trim());
            }
            else
            {
                //总部， 按机构首字母找直属分店
                if (args.loginBranchNo.Trim() != "0000")
                {

                    // With login trade type "1", login "1001" keeps branch "100105" by number
                    // prefix, plus any branch whose header is "1001".
                    if (loginTradeType == "1")
                    {
                        branches = branches.Where(e => (e.branch_no.Substring(0, 4) == args.loginBranchNo.Trim()) || (e.branch_header == args.loginBranchNo.Trim()));
                    }                    
                    else
                    {
                        if (isRptQuery == "0")
                        {
                            // Outside report queries, only branches whose first four number
                            // characters equal the login code are kept.
                            branches = branches.Where(e => e.branch_no.Substring(0, 4) == args.loginBranchNo.Trim());
                        }
                        else
                        {
                            // This path keeps stores whose header or number begins with the
                            // login branch's header.
                            var branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == args.loginBranchNo.Trim()).Select(b => b.branch_header);
                            //子母巷查询
                            branches = branches.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }
                }
                
            }
            // This is a pipe-separated whitelist such as "1|3", matched exactly against
            // trade_type.
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                branches = branches.Where(s=>arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                // The inner join keeps a branch only if its first four number characters match a
                // four-character headquarters row whose trade type is not listed.
                var arr = filterTradeTypes.Split('|').ToList();
                //先查总部，总部排除剔除的业态
                branches = branches.Join(
                    Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type)), //先查询总部
                    q1 => q1.branch_no.Trim().Substring(0, 4), r => r.branch_no.Trim(), (q1, r) => q1);
            }

            // This keeps only branches whose trade type equals the trimmed queryType.
            if (!string.IsNullOrEmpty(args.queryType))
            {
                branches = branches.Where(s => s.trade_type == args.queryType.Trim());
            }


          // Each branch still appears when no applying branch matches, but duplicate branch
          // numbers in the joined table yield one row per match.
          var list = branches
            .GroupJoin(Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null), t => t.apply_branch_no, b => b.branch_no, (t, left1) => new { t, left1 })
                .SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO
               {
                   id= h.t.branch_no,
                   name = h.t.branch_name,
                   man = h.t.branch_man ,
                   tel=h.t.branch_tel,
                   apply_branch_no = l1.branch_no,
                   apply_branch_name = l1.branch_name
               });

            // The count is taken before paging, so total covers every match.
            total = list.Count();
            //分页查询
            if (pageIndex.HasValue && pageSize.HasValue)
            {
               // Pages are 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
               // Ordering by id happens only when paging.
               list = list.OrderBy(i=> i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return list.ToList();
        }



    }
}
