/*
 * Builds a filtered, optionally paged list of open branch records as BranchDTO rows, each paired
 * with the number and name of its apply branch. MoQueryBranches reads string options from
 * queryParams, then narrows the branch query by text, by area or login branch, and by trade types
 * to keep and to drop. It then left-joins each branch to the branch named by its apply_branch_no.
 * The total is counted before paging, so it covers every matching row.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Wsm;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService

    {
        /// <summary>
        /// 分页/模糊  获取分公司　按照地市  省分公司添加-地市筛选功能   2017-04-29
        /// </summary>
        /// <param name="isArea">是否根据地市过滤</param>
        /// <param name="areaNo">地市代码</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">页大小</param>
        /// <returns></returns>
        public List<BranchDTO> MoQueryBranches(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams,
            int? pageIndex, int? pageSize, out int total)
        {
            // A key missing from queryParams falls back to an empty string; "query" goes through
            // ToObject<string>, while the other values are assigned from the dynamic entry
            // directly.
            string specialPara = queryParams.ContainsKey("specialPara") ? queryParams["specialPara"] : "";
            string query = queryParams.ContainsKey("query") ? queryParams["query"].ToObject<string>() : "";
            string contrainTradeTypes = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";
            string tmp = queryParams.ContainsKey("filterTradeType") ? queryParams["filterTradeType"] : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "";
            string currentOperId = queryParams.ContainsKey("currentOperId") ? queryParams["currentOperId"] : "";

            // Both settings come back as strings and are compared below only with "1" and "0".
            var admCustomerType = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3", true);
            var hq_wholesale = _sysSetSrv.GetSystemValByVarId("hq_wholesale", "0", true);

            // Branches whose IsClose is "1" are left out of every result.
            var result = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                result = result.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }

            // When the area filter applies, it replaces the login-branch filtering in the else
            // branch.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                //按地市过滤
                //去掉筛选，只用地市来确定可选分公司的范围。2018-11-12
                result = result.Where(o => o.branch_clsno == areaNo.Trim());
            }
            else
            {
                //省级货仓界面贸易单pda发货，发货客户仓库no和客户机构列表遵循只能看到自己分公司编码开头的分公司编码；货仓登录不过滤分公司。 2018-09-18
                if (loginBranchNo.Trim() != "0000")
                {
                    // Example: login branch "0101", login trade type "1" and both settings "1"
                    // keep branches whose number starts with "0101" or whose branch_header is
                    // "0101"; otherwise only the prefix test is used.
                    if (loginTradeType == "1" && admCustomerType == "1" && hq_wholesale == "1")
                    {
                        result = result.Where(e => (e.branch_no.Substring(0, 4) == loginBranchNo.Trim() ||
                                 e.branch_header == loginBranchNo.Trim()));
                    }
                    else
                    {
                        result = result.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    // A "0000" login with hq_wholesale "0" keeps numbers starting with "0000"; any
                    // other hq_wholesale value leaves the list unfiltered.
                    if (hq_wholesale == "0")
                    {
                        result = result.Where(t => t.branch_no.StartsWith(loginBranchNo));
                    }
                }
            }

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // The value is pipe-separated, e.g. "1|3" keeps trade types 1 and 3.
                var arr = contrainTradeTypes.Split('|').ToList();
                result = result.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(tmp))
            {
                var arr = tmp.Split('|').ToList();
                // Keeps a branch only if its trimmed number matches a branch record whose trade
                // type is not in the pipe-separated exclusion list.
                result = result
                    .Join(Repository.t_bd_branch_info.Where(t => (!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4 || true)
                                                                 && !arr.Contains(t.trade_type)),
                        q1 => q1.branch_no.Trim(),
                        r => r.branch_no.Trim(), (q1, r) => q1);
            }


            var applyBranches = Repository.t_bd_branch_info.Where(
                s => s.branch_no != "" && s.branch_no != null);
            // GroupJoin followed by DefaultIfEmpty forms a left join, so branches without a
            // matching apply branch are still returned.
            var result2 = result.GroupJoin(applyBranches,
                t => t.apply_branch_no, b => b.branch_no, (t, left1) => new {t, left1});
            var result3 = result2.SelectMany(h => h.left1.DefaultIfEmpty(),
                (h, l1) => new BranchDTO()
                {
                    id = h.t.branch_no,
                    name = h.t.branch_name,
                    man = h.t.branch_man,
                    tel = h.t.branch_tel,
                    apply_branch_no = l1.branch_no,
                    apply_branch_name = l1.branch_name
                });
            // Counted before Skip/Take so callers get the full match count for paging.
            total = result3.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based: page 3 with size 20 skips 40 rows and takes 20; ordering
                // by id keeps pages consistent between calls.
                result3 = result3.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return result3.ToList();
        }
    }
}
