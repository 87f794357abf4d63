/*
 * Builds a filtered, optionally paged list of open branches as BranchDTO rows, each paired with
 * the branch named in its apply_branch_no. A single IQueryable is narrowed step by step: first by
 * keyword and class prefix, then by either an area rule or a scope based on the login branch, and
 * then by trade types to include or exclude. Only after that is it left-joined, counted and paged.
 * The system value read at the start decides which scope rules apply.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 返利计划应用服务
    /// </summary>
    public partial class RebatePlanAppService
    {
        /// <summary>
        /// 查询机构信息
        /// </summary>
        /// <param name="loginBranchNo">当前登录机构编号</param>
        /// <param name="loginTradeType"></param>
        /// <param name="query">机构编号或机构名称的模糊查询关键字</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="total">总数</param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranches(
            string loginBranchNo,
            string loginTradeType,
            bool isArea,
            string areaNo,
            string clsNo,
            string contrainTradeTypes,
            string filterTradeTypes,
            string query,
            int? pageIndex,
            int? pageSize,
            out int total,
            string currentOperId,
            string chainStoreType = "0"
            )
        {
            // A result of "1" later lets a trade-type "1" login also see branches it heads, and
            // "2" narrows head-office operators to their own prefix.
            var adm_customer_type = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3", true);
            // total is an out parameter, so it must be assigned on every path; the real count is
            // set after filtering.
            total = 0;

            //获取机构
            IQueryable<t_bd_branch_info> branchsQuery = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            // A keyword made only of spaces trims to empty, so it adds no filter.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // Matches a substring of either the number or the name, so "01" keeps "0001" as
                // well as any name containing "01".
                branchsQuery = branchsQuery.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }

            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // Prefix match on the class number: "01" keeps classes "01" and "0102".
                branchsQuery = branchsQuery.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Compares the first areaNo-length characters of the class number with areaNo,
                // which works as a prefix match.
                branchsQuery = branchsQuery.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());

                // Numbers of trade-type "1" branches are loaded into memory, so a branch can be
                // tested by its first four characters; for example, "00120003" is tested as
                // "0012".
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                // Any chainStoreType other than "0" or "1" leaves the query unchanged.
                switch (chainStoreType)
                {
                    //不包含连锁店
                    case "1":
                        {
                            // Keeps only branches headed by "0000" that are not trade type "1" and
                            // do not sit under a trade-type "1" prefix.
                            branchsQuery = branchsQuery
                                .Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                        }
                    //包含连锁店
                    case "0":
                        {
                            // Keeps branches headed by "0000" plus every branch under a trade-type
                            // "1" prefix.
                            branchsQuery = branchsQuery
                                .Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                        }
                }
            }
            else
            {
                #region 非选择门店
                if (loginBranchNo.Trim() != "0000")  //直营总店可以查看所有门店
                {
                    if (loginTradeType == "1" && adm_customer_type == "1")
                    {
                        // A login of "0012" sees "00120001" and any branch whose header is "0012".
                        branchsQuery = branchsQuery.Where(e => (e.branch_no.Substring(0, 4) == loginBranchNo.Trim()) || (e.branch_header == loginBranchNo.Trim()));
                    }
                    else
                    {
                        // Other logins see only numbers that start with their own four-character
                        // code.
                        branchsQuery = branchsQuery.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    //总部不是爬虫刷的数据就要判断门店
                    if (currentOperId != "1001")
                    {
                        //用于判断单档口的 日结 门店要把日结档口加上
                        var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            //不包含连锁店
                            case "1":
                                {
                                    branchsQuery = branchsQuery
                                        .Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                    break;
                                }
                            //包含连锁店
                            case "0":
                                {
                                    branchsQuery = branchsQuery
                                        .Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                    break;
                                }
                        }

                        // After the chain-store rule, this further limits results to numbers
                        // starting with the trimmed login number.
                        if (adm_customer_type == "2")
                        {
                            //采集未改造功能之前
                            branchsQuery = branchsQuery.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }

                    }
                }
                #endregion
            }
            //仅包含规则中的业态
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Takes a '|'-separated list, so "1|3" keeps trade types "1" and "3".
                var arr = contrainTradeTypes.Split('|').ToList();
                branchsQuery = branchsQuery.Where(s => arr.Contains(s.trade_type));
            }

            //使用规则排除的业态
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // The exclusion is done as an inner join on trimmed numbers against branches whose
                // trade type is not listed. A branch survives only if such a row exists, and it
                // repeats once per matching row.
                branchsQuery = branchsQuery
                    .Join(Repository.t_bd_branch_info
                        .Where(t => (!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4 || true) && !arr.Contains(t.trade_type)),
                        q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }

            // GroupJoin plus DefaultIfEmpty forms a left join, so branches with no matching apply
            // branch still appear with null apply fields.
            var result =
               branchsQuery.GroupJoin(
                   Repository.t_bd_branch_info.Where(t => t.branch_no != "" && t.branch_no != null),
                   t => t.apply_branch_no,
                   b => b.branch_no,
                   (t, left1) => new { t, left1 })
                   .SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) =>
                   new BranchDTO
                   {
                       id = h.t.branch_no,
                       name = h.t.branch_name,
                       man = h.t.branch_man,
                       tel = h.t.branch_tel,
                       apply_branch_no = l1.branch_no,
                       apply_branch_name = l1.branch_name
                   });

            // Counted before paging, so total reports every match.
            total = result.Count();

            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Paging applies only when both values are given. pageIndex is 1-based: page 3
                // with size 20 skips 40 rows and takes 20. Ordering by id keeps pages consistent.
                result = result.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            // The database query runs here.
            return result.ToList();
        }
    }
}
