/*
 * Builds one deferred query over the branch table, narrowing it step by step by open status,
 * search text, class prefix, area or login scope, and trade types. It then left-joins each
 * remaining row to the branch named in its apply_branch_no and projects the result into BranchDTO.
 * The full match count goes out through total before any paging is applied, and the database runs
 * the query when it is counted and listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net.Http;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using System.Data;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class TGAppService


    {
        public List<BranchDTO> QueryBranches(string loginBranchNo,
            bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes,
            string status, string query, int? pageIndex, int? pageSize, out int total, string loginTradeType = "",
            string isRptQuery = "0",
            string queryType = "")
        {
            // Placeholder only; total is replaced by the real count further down.
            total = 1;
            var dbset = this.Repository.t_bd_branch_info.AsQueryable();
            // Any non-empty status lifts this filter, so closed branches are included too.
            if (status == null || String.IsNullOrEmpty(status))
            {
                dbset = dbset.Where(b => b.IsClose != "1"); //只查不关闭的
            }
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                dbset =
                    dbset.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo) && !string.IsNullOrWhiteSpace(clsNo))
            {
                dbset = dbset.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            // Area queries match on the class code prefix, so areaNo "12" matches branch_clsno
            // "1203" whatever the login branch is.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                //按地区查询时不区分用户的机构登录级别
                dbset = dbset.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            }
            else
            {
                // A login branch of "0000" skips all scope filters and sees every branch.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1") //用户登录的是客户自营点,则只能查看自己的机构信息
                    {
                        dbset = dbset.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {

                        if(isRptQuery == "0")
                        {
                            // Keeps branches whose first four characters equal the login number,
                            // so login "0012" matches "0012001".
                            dbset = dbset.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {
                            // This query runs as a subquery inside the next filter. It matches a
                            // branch by the first four characters of its own number or of its
                            // header.
                            var branch_header = this.Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header);
                            dbset = dbset.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
                        }


                    }

                }
            }

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Trade types are pipe-separated, so "1|3" keeps rows whose trade_type is "1" or
                // "3".
                var arr = contrainTradeTypes.Split('|').ToList<string>();
                dbset = dbset.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList<string>();
                // Keeps a row only if its four-character root branch exists and that root's trade
                // type is not in the excluded list.
                dbset = dbset.Join(this.Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type)),
                    q1 => q1.branch_no.Trim().Substring(0, 4),
                    r => r.branch_no.Trim(),
                    (q1, r) => q1);
            }

            if (!string.IsNullOrEmpty(queryType))
            {
                dbset = dbset.Where(s => s.trade_type == queryType.Trim());
            }

            // Rows without an applying branch are dropped before the join.
            dbset = dbset.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null);
            // The left join keeps rows whose apply_branch_no matches no branch. For those rows,
            // apply_branch_no and apply_branch_name in the DTO come back empty.
            var result = dbset.GroupJoin(this.Repository.t_bd_branch_info.Where(t => t.branch_no != null && t.branch_no != ""),
                t => t.apply_branch_no,
                b => b.branch_no,
                (t, left1) => new { t, left1 }).SelectMany(joined => joined.left1.DefaultIfEmpty(), (l1, r1) => new BranchDTO
                {
                    id = l1.t.branch_no,
                    name = l1.t.branch_name,
                    man = l1.t.branch_man,
                    tel = l1.t.branch_tel,
                    apply_branch_no = r1.branch_no,
                    apply_branch_name = r1.branch_name
                });

            // Counted before paging, so total reflects every match and not just one page.
            total = result.Count();
            // pageIndex starts at 1, so page 3 of size 20 skips 40 rows and takes 20. Entity
            // Framework needs the OrderBy before it can apply Skip.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                //查询部份机构信息
                result = result.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return result.ToList();
        }
    }
}
