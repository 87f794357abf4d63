/*
 * Builds a filtered and optionally paged list of open branches from the branch table for the
 * current login. The query is composed step by step: a text and class filter, then either an area
 * filter with a store-type rule or a login-scope filter, then trade-type include and exclude
 * lists. Each result is then joined to the branch named in its apply field. The composed query
 * runs only at the count and the final ToList, and total receives the count before paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin {
    public partial class MCAppService  {
        /// <summary>
        /// query and clsNo must be non-null because Trim is called on them unguarded. The same
        /// holds for areaNo when isArea is true and for loginBranchNo otherwise.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0", string isRptQuery = "0", string queryType = "") {
            var qargs = new {
                loginBranchNo = loginBranchNo,
                areaNo = areaNo,
                clsNo = clsNo,
                contrainTradeTypes = contrainTradeTypes,
                query = query,
                queryType = queryType
            };

            bool isinjscs = false;//isinjscs 用于classINJSCS 系统判断门店是否属于直营;
            // "2" is rewritten to "1", so it takes the case "1" rule in the area switch below.
            // Values such as "3" match no case and add no store-type filter.
            if( chainStoreType == "2" )// "2"= isinjscs 字段定义为:"1"为是只查直营门店, "0"为否
            {
                isinjscs = true; chainStoreType = "1"; 
            }
            // The out parameter must be assigned; its real value comes from the count after all
            // filters.
            total = 1;
            //1.指定必需条件
            var branches = from b in Repository.t_bd_branch_info
                           where b.IsClose != "1"
                           select b;
            //2.指定查询条件(门店编号，门店名称)
            if (!string.IsNullOrEmpty(qargs.query.Trim()) && !string.IsNullOrWhiteSpace(qargs.query.Trim()))
                branches = from e in branches
                           where e.branch_no.Contains(qargs.query.Trim()) || e.branch_name.Contains(qargs.query.Trim())
                           select e;
            // A prefix match, so clsNo "01" keeps branches classed "0102".
            if (!string.IsNullOrEmpty(qargs.clsNo.Trim()) && !string.IsNullOrWhiteSpace(qargs.clsNo.Trim()))
                branches = from e in branches
                           where e.branch_clsno.StartsWith(qargs.clsNo.Trim())
                           select e;
            //4.根据用户的权限范围来筛选相关的数据
            if (isArea && !string.IsNullOrEmpty(qargs.areaNo.Trim())) {
                // Comparing a leading substring as long as areaNo acts as a prefix match on the
                // class number.
                branches = from e in branches
                           where e.branch_clsno.Substring(0, qargs.areaNo.Trim().Length) == qargs.areaNo.Trim()
                           select e;
                // Numbers of every trade_type "1" branch, loaded once into memory and compared
                // with the first four characters of branch numbers below.
                var chainStoreBranches = (from e in Repository.t_bd_branch_info
                                          where e.trade_type == "1"
                                          select e.branch_no).ToList();

                // chainStoreType 门店类型：0 其它（除配送中心和配送出库单管理区域的门店外）、1 配送出库单管理区域的门店、2 配送中心 、3 全部门店
                switch (chainStoreType) {
                    case "1"://配送出库单管理区域的门店
                        // Keeps branches headed by "0000" that are not trade type "1" themselves.
                        // It drops any branch whose four-character prefix, such as "0001" in
                        // "000105", is a trade type "1" branch number.
                        branches = from e in branches
                                   where (e.branch_header == "0000" && e.trade_type != "1") && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4))
                                   select e;
                        break;
                    case "0"://其它门店（除配送中心）
                        // Keeps branches headed by "0000", or branches whose four-character prefix
                        // is a trade type "1" branch.
                        branches = from e in branches
                                   where e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4))
                                   select e;
                        break;
                }
            }
            else {
                // A "0000" login gets no scope filter here.
                if (qargs.loginBranchNo.Trim() != "0000") {
                    if (loginTradeType == "1") {
                        // With login "0012", this keeps "001205" by prefix and any branch whose
                        // header is "0012".
                        branches = from e in branches
                                   where e.branch_no.Substring(0, 4) == qargs.loginBranchNo.Trim() || e.branch_header == qargs.loginBranchNo.Trim()
                                   select e;
                    }
                    else {
                        if (isRptQuery == "0") {
                            branches = from e in branches
                                       where e.branch_no.Substring(0, 4) == qargs.loginBranchNo.Trim()
                                       select e;
                        }
                        else {
                            // Looks up the login branch's header. Branches are kept when their
                            // header prefix or number prefix equals that header.
                            var branch_header = (from b in Repository.t_bd_branch_info where b.branch_no == qargs.loginBranchNo.Trim() select b.branch_header);
                            branches = from e in branches
                                       where branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4))
                                       select e;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(qargs.contrainTradeTypes)) {
                // Pipe-separated list, so "1|2" keeps trade types 1 and 2.
                var arr = qargs.contrainTradeTypes.Split('|').ToList();
                branches = from s in branches
                           where arr.Contains(s.trade_type)
                           select s;
            }
            if (!string.IsNullOrEmpty(filterTradeTypes)) {
                // The join keeps a branch only when its trimmed number matches a branch whose
                // trade type is not in this list.
                var arr = filterTradeTypes.Split('|').ToList();
                //"5"退出系统,所有门店可以退出系统. 
                branches =
                    from q1 in branches
                    join r in Repository.t_bd_branch_info.Where(t => (!qargs.contrainTradeTypes.Contains("5") &&
                                                  t.branch_no.Trim().Length == 4 || true) && !arr.Contains(t.trade_type))
                    on q1.branch_no.Trim() equals r.branch_no.Trim()
                    select q1;

            }
            // Exact match on a single trade type.
            if (!string.IsNullOrEmpty(qargs.queryType)) {
                branches = from s in branches
                           where s.trade_type == qargs.queryType.Trim()
                           select s;
            }
            //如果单号申请过调拨,则载入调出门店
            var t1 = from s in Repository.t_bd_branch_info
                     where s.branch_no != "" && s.branch_no != null
                     select s;
            // GroupJoin followed by SelectMany with DefaultIfEmpty forms a left join on
            // apply_branch_no. Branches with no matching apply branch therefore stay in the
            // result.
            var gp = branches.GroupJoin(t1, t => t.apply_branch_no, b => b.branch_no,
                (t, l1) => new { t, left1 = l1 }).SelectMany(x => x.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO {
                    id = h.t.branch_no,
                    name = h.t.branch_name,
                    man = h.t.branch_man,

                    tel = h.t.branch_tel,
                    apply_branch_no = l1.branch_no,
                    apply_branch_name = l1.branch_name
                });
            total = gp.Count();
            if (pageIndex.HasValue && pageSize.HasValue) {
                // pageIndex is 1-based: page 2 of size 20 skips 20 rows and takes 20. Ordering by
                // id is applied only when paging.
                gp = gp.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return gp.ToList();
        }
    }
}
