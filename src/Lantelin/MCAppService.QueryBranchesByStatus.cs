/*
 * Builds a filtered list of branches from the branch table as BranchDTOs, each paired with the
 * branch its apply_branch_no points to, and pages it when asked. Every filter is added to one
 * IQueryable in turn: open status, text search, class prefix, area or login-branch scope, trade
 * types to keep or exclude, and an exact type. The database then runs the whole query for the
 * count and again for the rows, so total is the count before paging.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MCAppService
    {
        public List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, 
            string status, string query, int? pageIndex, int? pageSize, out int total, string loginTradeType = "", string isRptQuery = "0",string queryType="")
        {
            total = 1;

            var branches = this.Repository.t_bd_branch_info.AsQueryable();
            // Only an empty or null status limits the result to branches whose IsClose is not "1".
            // Any other status value turns this filter off and is not used anywhere else.
            if (status == null || string.IsNullOrEmpty(status)) branches = branches.Where(b => b.IsClose != "1");

            // query, clsNo, areaNo and loginBranchNo must not be null, because Trim is called on
            // each of them.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                branches = branches.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                branches = branches.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }

            // The area filter matches the leading characters of branch_clsno, so areaNo "01" keeps
            // class "0105". When it applies, the login-branch scope below is skipped.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))//仅查询区域
                branches = branches.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            else
            {
                // A login of "0000" sees all branches. Any other login only sees branches whose
                // first four characters of branch_no equal the login, or, for trade type "1",
                // branches whose branch_header also equals it.
                if (loginBranchNo.Trim() != "0000")
                {
                    //三级市场开票分享单
                    if (loginTradeType == "1")
                    {
                        branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        #region 商店采购
                        if (isRptQuery == "0")
                        {
                            branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {

                            // branch_header is still a query, so Contains runs as a subquery
                            // matched against the login branch's header.
                            var branch_header = this.Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header);
                            branches = branches.Where(b => branch_header.Contains(b.branch_header.Substring(0, 4)) || branch_header.Contains(b.branch_no.Substring(0, 4)));
                        }
                        #endregion
                    }
                }
            }


            if (!string.IsNullOrEmpty(contrainTradeTypes))//只显示包含该职能组的
            {
                // The list is split on '|', so "1|3" keeps trade_type 1 or 3.
                var arr = contrainTradeTypes.Split('|').ToList();
                branches = branches.Where(s => arr.Contains(s.trade_type));
            }


            if (!string.IsNullOrEmpty(filterTradeTypes))//排除该职能组的，派生组织，禁用商店
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // The inner join keeps a branch only if its four-character prefix names a
                // four-character branch whose trade_type is not in the excluded list.
                branches = branches.Join(this.Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type)),
                    q1 => q1.branch_no.Trim().Substring(0, 4),
                    r => r.branch_no.Trim(),
                    (q1, r) => q1
                    );
            }

            //配送单使用，指定按类型查询数据
            if (!string.IsNullOrEmpty(queryType))
            {
                branches = branches.Where(s => s.trade_type == queryType.Trim());
            }

            var subQuery = this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);//子集的结构中的子集
            // The left join keeps branches that have no matching apply branch; for those,
            // apply_branch_no and apply_branch_name are null.
            var tmp = from t in branches
                      join left1 in subQuery on t.apply_branch_no equals left1.branch_no into h
                      from l1 in h.DefaultIfEmpty()
                      select new BranchDTO
                      {
                          id = t.branch_no,
                          name = t.branch_name,
                          man = t.branch_man,
                          tel = t.branch_tel,
                          apply_branch_no = l1.branch_no,
                          apply_branch_name = l1.branch_name
                      };


            total = tmp.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex starts at 1, so page 2 of size 20 skips 20 rows and takes 20. Without
                // both values, no order is applied.
                tmp = tmp.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return tmp.ToList();
        }
    }
}
