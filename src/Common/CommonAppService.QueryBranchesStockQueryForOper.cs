/*
 * Builds the list of open branches a stock query may show, as BranchDTO rows carrying each
 * branch's applying branch number and name. One LINQ query over t_bd_branch_info is narrowed step
 * by step: first by search text and class-code prefix, then by a visibility rule chosen from the
 * operator, the login branch and its trade type, the Look_Other_Stock setting and the super-grant
 * flag, then by trade-type lists. It is left-joined on apply_branch_no, counted into total before
 * paging, and read by ToList.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共业务模块-数据库访问
    /// </summary>
    public partial class CommonAppService
    {
        #region 业务模块中查询机构库存的方法
        /// <summary>
        /// 业务模块中查询机构库存的方法
        /// </summary>
        /// 
        /// <param name="loginBranchNo">登录的机构编号</param>
        /// <param name="loginTradeType">登录的机构类型</param>
        /// <param name="branch_header">查询机构类型</param>    
        /// <param name="operId">查询员工</param>
        /// <param name="isArea">是否查询本地</param>
        /// <param name="areaNo">查询本地的机构编号</param>
        /// <param name="clsNo">查询机构编号分类</param>
        /// <param name="contrainTradeTypes">需要查找的机构类型 1:A店  2:B店  3:C店  4:其他店 [值之间用|隔开用这个则表示只查找所传过来的值]</param>
        /// <param name="filterTradeTypes">需要过滤的机构类型 1:A店  2:B店  3:C店  4:其他店 [值之间用|隔开用这个则过滤掉所传过来的值]</param>     
        /// <param name="query">查询值查询机构查询值</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">页面大小</param>
        /// <param name="total">总记录数</param>
        /// <returns>返回机构查询结果</returns>
        public List<BranchDTO> QueryBranchesStockQuery(string loginBranchNo, string loginTradeType, string branch_header, string operId, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;

            // Closed branches (IsClose "1") are dropped here, and every later step only narrows
            // this set.
            var branches_query = from b in Repository.t_bd_branch_info where b.IsClose != "1" select b;
            //查询条件
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // query and clsNo are trimmed without a null check, so callers must pass non-null
                // strings, using empty to skip the filter.
                branches_query = branches_query.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // Class codes match by prefix, so clsNo "01" keeps a branch with class "0105".
                branches_query = branches_query.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            // True when any system row sets Look_Other_Stock to "1"; it decides between the wide
            // and narrow views below.
            var look_other_stock_flag = Repository.t_sys_system.Where(x => x.sys_var_id == "Look_Other_Stock" && x.sys_var_value == "1").Count() > 0 ? true : false;

            // The super-grant flag is used only when the login branch is 0000, and operator 1001
            // skips this whole visibility block and sees every open branch.
            var isSuperGrant = _operGrant.SuperGrant_flag(operId);

            //如果操作员不为1001时
            if (operId != "1001")
            {
                //判断是否传了查询机构
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                {
                    // With the flag set, areaNo is not used and the non-type-1 branches headed by
                    // 0000 are shown instead of the area.
                    if (look_other_stock_flag)
                    {
                        branches_query = branches_query.Where(e => e.branch_header == "0000" && e.trade_type != "1");
                    }
                    else
                    {
                        // Compares the first areaNo-length characters of the class code, so areaNo
                        // "02" matches class "0205".
                        branches_query = branches_query.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim() && e.trade_type != "1");
                    }

                }
                else
                {
                    // A super-granted login at 0000 gets no visibility filter at all.
                    if (loginBranchNo == "0000")
                    {
                        if (!isSuperGrant)
                        {
                            branches_query = branches_query.Where(e => e.branch_header == "0000" && e.trade_type != "1");
                        }
                    }
                    else
                    {
                        if (loginTradeType == "1")
                        {
                            // Trade type 1 sees its own family, e.g. login "0101" sees "010102"
                            // and any branch whose header is "0101".
                            branches_query = branches_query.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo || e.branch_header == loginBranchNo);
                        }
                        else
                        {
                            if (look_other_stock_flag)
                            {
                                if (branch_header != "0000")
                                {
                                    // Here the branch_header argument, not the login branch, picks
                                    // the group, and branches numbered under that header's own
                                    // prefix are left out.
                                    branches_query = branches_query.Where(e => e.branch_header == branch_header && e.branch_no.Substring(0, 4) != branch_header);
                                }
                                else
                                {
                                    branches_query = branches_query.Where(e => e.branch_header == "0000" && e.trade_type != "1");
                                }
                            }
                            else
                            {
                                // With the flag off, only branches whose number starts with the
                                // login branch number are visible.
                                branches_query = branches_query.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList<string>();
                // "1|2" keeps only trade types 1 and 2, and an empty string skips this filter.
                branches_query = branches_query.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList<string>();
                // Filters by parent: a branch stays only if its first four characters name a
                // four-character branch whose type is not excluded, so "010102" is dropped when
                // "0101" has an excluded type, and the inner join also drops branches with no such
                // parent.
                branches_query = branches_query.Join(Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !(arr.Contains(t.trade_type))),
                             q => q.branch_no.Trim().Substring(0, 4),
                             r => r.branch_no.Trim(),
                             (q1, r1) => q1);
            }

            //需要申请机构
            var two_query = Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);

            //是合并表名、查询条件
            var queryBranch = from t in branches_query
                              join b in two_query on t.apply_branch_no equals b.branch_no into left1
                              from l1 in left1.DefaultIfEmpty()
                              select new BranchDTO()
                              {
                                  // DefaultIfEmpty makes this a left join, so a branch with no
                                  // matching applying branch is still returned, with no applying
                                  // branch number or name.
                                  id = t.branch_no,
                                  name = t.branch_name,
                                  man = t.branch_man,
                                  tel = t.branch_tel,
                                  apply_branch_no = l1.branch_no,
                                  apply_branch_name = l1.branch_name,
                              };

            // Counted before paging so total reports every match, not just the current page.
            total = queryBranch.Count();
            //分页排序数据
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex counts from 1: page 3 of size 20 skips 40 rows and takes 20, and
                // ordering by id keeps pages stable.
                queryBranch = queryBranch.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            // The query runs only here and in the Count above, so it reaches the database twice.
            return queryBranch.ToList();
        }
        #endregion
    }
}
