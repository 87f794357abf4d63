/*
 * Builds a filtered, paged list of business units from the branch table, for choosing a document's
 * counterparty. It starts from every unit not marked closed and narrows by keyword and class
 * prefix. It then applies either area rules or rules keyed to the login unit and operator rights,
 * followed by include and exclude trade-type lists and an exact type. Each remaining unit is
 * left-joined to the unit named by its apply_branch_no, counted into total, then ordered and
 * paged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Transactions;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 老烟产地退货业务服务接口的实现
    /// </summary>
    public partial class LliaoOutAppService
    {
        /// <summary>
        /// 查询单据往来单位信息(经营单位表t_bd_branch_info)
        /// </summary>
        /// <param name="loginBranchNo">当前登陆单位[该账号所属单位]</param>
        /// <param name="isArea">是否按门店管辖区域查询</param>
        /// <param name="areaNo">门店管辖区域编码</param>
        /// <param name="query">查询关键字,支持按门店编号和门店名称的任意字符模糊查询</param>
        /// <param name="pageIndex">请求的页码</param>
        /// <param name="pageSize">每页最大返回记录条数</param>
        /// <returns>经营往来单位分页信息数据列表</returns>
        public List<EVMETOR.ESHOP5.Application.Core.BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total,string currentOperId,string chainStoreType="0",string isRptQuery="0",string queryType="")
        {
            // A chainStoreType of "2" is folded into "1", so the switch below handles it as the
            // distribution-centre case, and the flag records that "2" was passed.
            bool chainStoreAllFlag = false;
            if (chainStoreType == "2")
            {
                chainStoreAllFlag = true;
                chainStoreType = "1";
            }
            // Super-manager status only matters when the login branch is head office "0000", where
            // it lifts the restriction to non-store head-office units.
            bool superManager = _operGrant.SuperGrant_flag(currentOperId);
            // total is an out parameter, so it must be assigned; it is replaced by the real count
            // before returning.
            total = 1;
            var query_branch = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            //关键字过滤--查询经营单位表的主键编号和名称任意包含关键字组合  
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // Matches the keyword anywhere in either the number or the name, so "12" keeps
                // unit 0012 and any unit whose name contains "12".
                query_branch = query_branch.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            //管辖区域过滤
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // Class prefix match, so clsNo "01" keeps class codes 01, 0101, 0102 and so on.
                query_branch = query_branch.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            //向上管辖关系
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Keeps units whose class code begins with the area code, compared over the area
                // code's length.
                query_branch = query_branch.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                //加盟统配中心 查询统配门店A和自提门店B[2017-07-19] 加盟商下属门店
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                // chainStoreBranches holds the numbers of all trade type "1" units, loaded into
                // memory, and the cases treat the first four characters of a unit number as the
                // store that owns it.
                switch (chainStoreType)
                {
                    case "1"://加盟统配中心 配送中心[统配门店A:非总部且非DC门店]+自提门店B
                        // Keeps non-store children of head office whose owning prefix is not a
                        // store, so with 0001 a store, unit 000101 is dropped.
                        query_branch = query_branch.Where(e => (e.branch_header == "0000") && e.trade_type != "1" && (!chainStoreBranches.Contains(e.branch_no.Substring(0, 4))));
                        break;
                    case "0"://加盟商
                        // Keeps head-office children plus every unit whose four-character prefix
                        // is a store number, stores included; any other chainStoreType leaves only
                        // the area filter.
                        query_branch = query_branch.Where(e => (e.branch_header == "0000") || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;

                }
            }
            else//按登录账号所属单位处理
            {
                //当前登录账号为非总部
                if (loginBranchNo.Trim() != "0000")
                {
                    //选择单位为门店类型时:登录账号表头和该账号所属单位表头相同
                    if (loginTradeType == "1")
                    {
                        // Store selection keeps units numbered under the login branch prefix, or
                        // whose header is the login branch.
                        query_branch = query_branch.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    //选择单位为非门店类型[1.供应商 2.加盟商 3.配送中心]时 
                    else
                    {
                        //业务单据录入时可以选择下属所有自营分店、自营分店和加盟分店，DC门店，中间商。
                        if (isRptQuery == "0")
                        {
                            // Document entry keeps only units whose number starts with the login
                            // branch number.
                            query_branch = query_branch.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        //报表统计时，选择单位类型为门店时，可以选择所有集团下属的门店数据[主要是适用于总仓移动加权统计，加权统计数据包含所有，但报表不再是仓库视角]
                        else
                        {
                            // allbranchheader stays a subquery holding the login branch's own
                            // header, and units whose header or number begins with it are kept,
                            // widening the scope to the parent group.
                            var allbranchheader = Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header);
                            query_branch = query_branch.Where(e => allbranchheader.Contains(e.branch_header.Substring(0, 4)) || allbranchheader.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }
                }
                else
                {

                    // At head office a super manager sees every open unit, while other operators
                    // see only non-store children of head office.
                    if (!superManager)
                    {
                        query_branch = query_branch.Where(e => (e.branch_header == "0000") && e.trade_type != "1");
                    }
                }

            }

            //指定单位类型过滤
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // contrainTradeTypes is a pipe-separated whitelist, e.g. "1|3" keeps types 1 and 3
                // only.
                var arr = contrainTradeTypes.Split('|').ToList();
                query_branch = query_branch.Where(s => arr.Contains(s.trade_type));
            }
            //过滤不需要的单位类型 因为接口保存的时候 发出方可能不在这里过滤 收货方再来过滤
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // Joining on the trimmed branch number against units whose type is outside the
                // exclusion list drops units of excluded types.
                query_branch = query_branch.Join(Repository.t_bd_branch_info.Where(t => ((contrainTradeTypes.Contains("5") == false && t.branch_no.Trim().Length == 4) || true) && !arr.Contains(t.trade_type)), q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }

            if (!string.IsNullOrEmpty(queryType))
            {
                // Exact match on the trimmed type code, applied after the lists above.
                query_branch = query_branch.Where(s => s.trade_type == queryType.Trim());
            }
            // Header candidates skip empty or null numbers, so a unit with a blank apply_branch_no
            // finds no match and keeps null header fields.
            var left_query_branch = Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            // Left outer join: units with no matching reporting unit are still returned, with null
            // apply_branch fields.
            var branchInfo = query_branch.GroupJoin(left_query_branch,
                                               e => e.apply_branch_no,
                                               e => e.branch_no,
                                               (t, left1) => new
                                               {
                                                   t = t,
                                                   left1 = left1,

                                               }).SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new EVMETOR.ESHOP5.Application.Core.BranchDTO
                                               {
                                                   id = h.t.branch_no,
                                                   name = h.t.branch_name,
                                                   man = h.t.branch_man,
                                                   tel = h.t.branch_tel,
                                                   apply_branch_no = l1.branch_no,//单据用头往来单位
                                                   apply_branch_name = l1.branch_name,//单据用头往来单位
                                               }
                                               );

            // Counted before paging so total covers every match, not just the returned page.
            total = branchInfo.Count();
            //从查询获取的queryable数据集中获取结果集合
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Pages are 1-based: pageIndex 3 with pageSize 20 skips 40 and takes 20, ordered
                // by number so pages stay stable; without both values all rows come back
                // unordered.
                branchInfo = branchInfo.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            // The query runs against the database here.
            return branchInfo.ToList();
        }
    }
}
