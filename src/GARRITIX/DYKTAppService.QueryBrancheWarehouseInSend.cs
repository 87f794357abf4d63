/*
 * Returns supplier branch records (trade_type "5") as a list, filtered by an optional dictionary
 * of query parameters. The "type" entry chooses which branch-number rules apply, and those rules
 * depend on the caller's login branch, trade type and area-manager flag. All conditions are
 * collected as expression predicates and passed together to Repository.Query. The results are then
 * left-joined to the branch table on apply_branch_no to add the applying branch's number and name.
 * Some parameter combinations return null instead of a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 0041-大协议
    /// </summary>
    public partial class DYKTAppService
    {

        /// <summary>
        /// 查询送货供应商
        /// </summary>
        /// <param name="queryParams"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBrancheWarehouseInSend(Dictionary<string, dynamic> queryParams, int? pageIndex, int? pageSize, out int total)
        {

            // Set before any early return, so a null result always reports a total of 0.
            total = 0;

            #region 组织查询条件集合

            List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> listWhere = new List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>>();
            // Each parameter is optional; a missing key gives an empty string, or false for
            // isAreaManager.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : string.Empty;//登录机构编码 
            string branchHeader = queryParams.ContainsKey("branchHeader") ? queryParams["branchHeader"] : string.Empty;//机构编码前缀
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : string.Empty;//交易类型
            bool isAreaManager = queryParams.ContainsKey("isAreaManager") ? SIConverter.TryBool(queryParams["isAreaManager"]) : false;//登录人是否为区域经理
            string currentAreaNo = queryParams.ContainsKey("currentAreaNo") ? queryParams["currentAreaNo"] : string.Empty; //单据查询时，单据所属机构的类型
            string query = queryParams.ContainsKey("query") ? queryParams["query"] : string.Empty;
            string clsNo = queryParams.ContainsKey("clsNo") ? queryParams["clsNo"] : string.Empty;
            // The region titles below map "2" to store management, "3" to logistics and "8" to
            // wholesale; any other value, including a missing key, returns null.
            string area = queryParams.ContainsKey("type") ? queryParams["type"] : string.Empty;

            // Added first, ahead of any optional filter.
            listWhere.Add(p => p.trade_type == "5");  //只查询供应商

            #region 机构类别查询条件拼接

            if (!string.IsNullOrEmpty(clsNo))
                listWhere.Add(p => p.branch_clsno == clsNo);
            // Free-text search matches a substring of either the branch name or the branch number.
            if (!string.IsNullOrWhiteSpace(query))
                listWhere.Add(p => p.branch_name.Contains(query) || p.branch_no.Contains(query));

              #endregion

            #region 门店管理机构

            if (area == "2")
            {
                //总部管理
                if (loginBranchNo == "0000" && !isAreaManager)
                {
                    // Head office sees suppliers whose number starts with "0000" and is longer
                    // than it, e.g. "00001" but not "0000" itself.
                    listWhere.Add(p => p.branch_no.StartsWith("0000") && p.branch_no.Length > 4);
                }
                //区域经理管理
                else if (isAreaManager)
                {
                    // An area manager sees only suppliers whose class number equals the current
                    // area number.
                    listWhere.Add(p => p.branch_clsno == currentAreaNo);
                }
                else
                {
                    listWhere.Add(p => p.branch_no.StartsWith(loginBranchNo));
                }
            }
            #endregion

            #region 物流管理机构

            else if (area == "3")
            {
                //总部管理
                if (loginBranchNo == "0000" && !isAreaManager)
                {
                    // A deferred query of trade-type "2" branch numbers; Count() runs it, and if
                    // it finds none the method returns null.
                    var branch_nos = Repository.t_bd_branch_info.Where(p => p.trade_type == "2").Select(p => p.branch_no);
                    if (branch_nos == null || branch_nos.Count() <= 0)
                        return null;
                    // Compares the supplier's first four characters with those branch numbers,
                    // e.g. supplier "00121" matches branch "0012".
                    listWhere.Add(p => branch_nos.Contains(p.branch_no.Substring(0, 4)));
                }
                else
                {
                    //物流管理机构，处理单据的时候，只有交易地点选择门店的单据需要指定物流中心，
                    // 采购退供应商，客户销售，门店追补,门店退货，赠送给客户 
                    if (loginTradeType == "2")
                    {
                        // Excludes the login branch itself and has no empty check, because the
                        // "0000" prefix alternative in the next line still matches head-office
                        // suppliers.
                        var branch_nos = Repository.t_bd_branch_info.Where(p => p.trade_type == "2" && p.branch_no != loginBranchNo).Select(p => p.branch_no);
                        listWhere.Add(p => branch_nos.Contains(p.branch_no.Substring(0, 4)) || p.branch_no.StartsWith("0000"));
                    }
                    else
                    {
                        // When no trade-type "2" branch exists, the filter falls back to the
                        // head-office "0000" prefix alone.
                        var branch_nos = Repository.t_bd_branch_info.Where(p => p.trade_type == "2").Select(p => p.branch_no);
                        if (branch_nos == null || branch_nos.Count() <= 0)
                            listWhere.Add(p => p.branch_no.StartsWith("0000"));
                        else
                            listWhere.Add(p => branch_nos.Contains(p.branch_no.Substring(0, 4)) || p.branch_no.StartsWith("0000"));

                    }
                }
            }
            #endregion

            #region 批发部门管理

            else if (area == "8")
            {
                //总部管理
                if (loginBranchNo == "0000" && !isAreaManager)
                {
                    // Head office in wholesale mode matches the four-character prefixes of every
                    // branch whose trade type is not "2"; it returns null when none exist.
                    var branch_nos = Repository.t_bd_branch_info.Where(p => p.trade_type != "2").Select(p => p.branch_no);
                    if (branch_nos != null && branch_nos.Count() > 0)
                        listWhere.Add(p => branch_nos.Contains(p.branch_no.Substring(0, 4)));
                    else
                        return null;
                }
                //区域经理管理
                else if (isAreaManager)
                {
                    // Also excludes trade type "1" and keeps only branches in the current area
                    // class.
                    var branch_nos = Repository.t_bd_branch_info.Where(p => p.trade_type != "2" && p.trade_type != "1" && p.branch_clsno == currentAreaNo).Select(p => p.branch_no);
                    if (branch_nos != null && branch_nos.Count() > 0)
                        listWhere.Add(p => branch_nos.Contains(p.branch_no.Substring(0, 4)));
                    else
                        return null;
                }
                else if (loginTradeType == "1")
                {
                    listWhere.Add(p => p.branch_no.StartsWith(loginBranchNo));

                }
                else if (loginTradeType == "2")
                {
                    // A login trade type of "2" gets no wholesale suppliers.
                    return null;
                }
                else
                {
                    listWhere.Add(p => p.branch_no.StartsWith(loginBranchNo));

                }
            }

            #endregion


            else
            {
                return null;
            }
            // Runs all collected predicates together, ordered by branch_clsno.
            var listResult = Repository.Query<t_bd_branch_info, string>(listWhere, e => e.branch_clsno, true);

            // Blank and null numbers are removed from the join side so they never pair with a
            // supplier's apply_branch_no.
            var join3 = Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            // GroupJoin with DefaultIfEmpty keeps suppliers with no matching applying branch. A
            // supplier is repeated once for each branch sharing its apply_branch_no.
            var result = listResult.GroupJoin(
                join3, t => t.apply_branch_no, c => c.branch_no, (t, l) => new { t, left1 = l }).SelectMany(
                    h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO { id = h.t.branch_no, name = h.t.branch_name, man = h.t.branch_man, tel = h.t.branch_tel, apply_branch_no = l1.branch_no, apply_branch_name = l1.branch_name });

               
          
            #endregion
            // Counts the joined rows before paging, so total reflects all matches.
            total = result.Count();
            // Paging runs only when both values are given and replaces the branch_clsno order with
            // an order by id. pageIndex is 1-based: page 3 with size 20 skips 40 rows and takes
            // 20.
            if (pageIndex != null && pageSize != null)
                result = result.OrderBy(i=>i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);

            // Runs the query and returns the rows as a list.
            return result.ToList();
        }
    }
}
