/*
 * Builds a filtered list of branch records as BranchDTOs, with optional paging. The query starts
 * from every branch row and narrows it in turn: by close status, by text search and by class
 * prefix. It then applies either an area prefix or a scope based on the login branch, and includes
 * or excludes trade types. Each remaining row is left-joined to its apply branch. The query stays
 * deferred until Count and ToList, so each of them runs it against the repository.
 */
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Gma.QrCodeNet.Encoding.Net35;
using System.Web.Hosting;
using System.Net.Http;
using System.Net.Security;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MKAppService
    {
        /// <summary>
        /// 根据条件查询分支机构
        /// </summary>
        /// <param name="loginBranchNo"></param>
        /// <param name="areaNo"></param>
        /// <param name="clsNo"></param>
        /// <param name="contrainTradeTypes">限制</param>
        /// <param name="filterTradeTypes">过滤</param>
        /// <param name="status"></param>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <param name="loginTradeType">用来判断是否是中心、分店登录，用来限制销售往来单位是否是同一营业部</param>
        /// <param name="isRptQuery">是否是报表查询调用方法，因为报表需要限制登录机构与查询机构设计，普通单据输入不需要，0：否，1：是</param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string status, string query,
            int? pageIndex, int? pageSize, out int total, string loginTradeType = "", string isRptQuery = "0", string queryType = "")
        {
            // This value is only a placeholder for the out parameter; it is overwritten by the
            // count before the method returns.
            total = 1;
            var service = Repository.t_bd_branch_info.AsQueryable();
            // Only a null or empty status hides closed branches. Any other status value keeps them
            // and is never compared against anything.
            if (status == null || string.IsNullOrEmpty(status))
            {
                service = service.Where(b => b.IsClose != "1");
            }
            // query is trimmed without a null check, so a null query throws here; clsNo, areaNo
            // and loginBranchNo are handled the same way below.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                service = service.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                service = service.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Compares a class-number prefix whose length is the trimmed area length. For
                // example, areaNo "01" keeps clsno "0102". When this branch runs, no login scope
                // is applied.
                service = service.Where(e => e.branch_clsno.Substring(0, (areaNo.Trim()).Length) == areaNo.Trim());
            }
            else
            {
                // A login of "0000" skips every scope restriction.
                if (loginBranchNo.Trim() != "0000")
                {
                    // Keeps rows whose first four characters of branch_no equal the trimmed login
                    // number, or whose header is the login branch.
                    if (loginTradeType == "1")
                    {
                        //营业部登录销售的时候只能销售同一营业部的商品
                        service = service.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        if (isRptQuery == "0")
                        {
                            //中心登录销售的时候只能销售同一中心下面的商品
                            service = service.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {
                            //中心总部登录报表，查询本中心下的报表，不可以查询跨中心的数据，暂时使用
                            var branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header);
                            // branch_header is still an unexecuted query. A row matches when the
                            // first four characters of its header or its own number equal the
                            // login branch's header.
                            service = service.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }

                }
            }

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // The list is pipe-separated, so "1|3" keeps rows with trade type "1" or "3".
                var arr = contrainTradeTypes.Split('|').ToList();
                service = service.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();

                // The inner join keeps a row only if a four-character branch equal to the first
                // four characters of its trimmed number exists and that branch's trade type is not
                // listed. Rows without such a parent are dropped.
                var temp = from q1 in service
                           join r in Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type)) on q1.branch_no.Trim().Substring(0, 4) equals r.branch_no.Trim()
                           select q1;

                service = temp;
            }
            if (!string.IsNullOrEmpty(queryType))
            {
                service = service.Where(s => s.trade_type == queryType.Trim());
            }
            // This is a left join on apply_branch_no; unmatched rows get null apply fields. Blank
            // branch numbers are removed from the right side.
            var result = service.GroupJoin(Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null), t => t.apply_branch_no, b => b.branch_no, (t, left1) => new { t = t, left1 = left1 })
            .SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO
            {
                id = h.t.branch_no,
                name = h.t.branch_name,
                man = h.t.branch_man,
                tel = h.t.branch_tel,
                apply_branch_no = l1.branch_no,//此处查询的是use_brh_no与branch_no的左连接，所以把两个往来单位的名称都带出来了，便于展示
                apply_branch_name = l1.branch_name
            });
            // Counting happens before paging, so total covers every match.
            total = result.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based: index 2 with size 20 skips 20 rows and takes 20. Results
                // without paging stay unordered.
                result = result.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return result.ToList();
        }
    }
}
