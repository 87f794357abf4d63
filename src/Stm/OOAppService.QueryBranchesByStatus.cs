/*
 * Builds one filtered query over the branch table and returns matching branches as BranchDTO rows,
 * with an optional page and the total count before paging. Optional filters narrow the query in
 * turn: status, text search, class prefix, then either an area filter or limits based on the login
 * branch, then trade-type include and exclude lists, then one target trade type. Each step adds to
 * the same deferred IQueryable, so the database runs the whole query only at Count and ToList.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class OOAppService
    {
        /// <summary>
        /// 门店列表
        /// </summary>
        /// <param name="loginBranchNo">登录门店编号</param>
        /// <param name="isArea">是否区域查询</param>
        /// <param name="areaNo">门店的区域编号</param>
        /// <param name="clsNo">门店类别编号</param>
        /// <param name="contrainTradeTypes">要包含的门店类型</param>
        /// <param name="filterTradeTypes">要过滤的门店类型</param>
        /// <param name="status">门店状态</param>
        /// <param name="query">门店编号或者门店名称</param>
        /// <param name="pageIndex">起始页码</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="total">总记录条数</param>
        /// <param name="isRptQuery">是否是报表查询调出</param>
        ///<param name="queryType">目的门店类型</param>
        public List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea, string areaNo,string clsNo,string contrainTradeTypes, string filterTradeTypes, string status, string query, int? pageIndex, int? pageSize,out int total,string loginTradeType="",string isRptQuery="0",string queryType="")
        {
            total = 1;
            // Nothing runs here; later Where and Join calls compose into a single SQL query.
            var dtos = Repository.t_bd_branch_info.AsQueryable();
            // Only a null or empty status hides closed branches (IsClose "1"); any other status
            // value shows closed ones too and is not otherwise used.
            if (null == status || string.IsNullOrEmpty(status))
            {
                dtos = dtos.Where(b => b.IsClose != "1");
            }
            // query and clsNo must not be null, because Trim is called on them directly.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                dtos = dtos.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // Prefix match, so clsNo "01" keeps classes "01", "0102" and so on.
                dtos = dtos.Where(e=>e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Compares the leading areaNo.Length characters of the class number, so this is
                // also a prefix match; when it applies, the login-branch limits below are skipped.
                dtos = dtos.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            }
            else
            {
                //非管理部登录只能查询自己门店
                if (loginBranchNo.Trim() != "0000")
                {
                    //登录门店是总仓时可看自己及下属门店，其余情况只能看自己
                    if (loginTradeType == "1")
                    {
                        // Login branch "0000" sees everything; for a trade type "1" login of
                        // "0102", branch "010201" matches by prefix and any branch with header
                        // "0102" matches too.
                        dtos = dtos.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());

                    }
                    else
                    {
                        if (isRptQuery == "0")
                        {
                            dtos = dtos.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {
                            // Subquery for the login branch's header; it becomes part of the SQL,
                            // not a separate round trip.
                            var branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header);
                            // Keeps branches whose header or number starts with that header's
                            // value.
                            dtos = dtos.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Pipe-separated list: "1|3" keeps trade types 1 and 3.
                var arr = contrainTradeTypes.Split('|').ToList();
                dtos = dtos.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                // The inner join keeps a branch only when a 4-character branch equal to its first
                // four characters exists and has a trade type outside the list.
                var arr = filterTradeTypes.Split('|').ToList();
                //调整调出门店为小门店
                dtos = dtos.Join(Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length==4 && !arr.Contains(t.trade_type)), q1 => q1.branch_no.Trim().Substring(0, 4), r => r.branch_no.Trim(), (q1, r) => q1);
            }
            //目的门店类型过滤
            if (!string.IsNullOrEmpty(queryType))
            {
                dtos = dtos.Where(s => s.trade_type == queryType.Trim());
            }
            // Left join: when apply_branch_no has no matching branch, apply_branch_no and
            // apply_branch_name come back null.
            var query2 = from t in dtos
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
            // Counted before paging, so total is the full match count.
            total = query2.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex starts at 1: page 2 of size 20 skips 20 and takes 20. Without paging
                // there is no explicit order.
                query2 = query2.OrderBy(i => i.id).Skip((pageSize.Value) * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return query2.ToList();
        }

    }
}
