/*
 * Builds a list of branches for a dropdown by stacking filters onto one query over the branch
 * table. The filters cover open status, a text search, class prefix, the login's area or branch
 * scope, and included or excluded trade types. It then left-joins each branch to its apply branch
 * and optionally pages the result. The count goes out through total, and nothing runs against the
 * data source until the count and the final ToList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoBackAppService
    {

        #region 分店下拉计算

        /// <summary>
        /// 获取分店
        /// </summary>
        /// <returns></returns>
        public List<BranchDTO> QueryBranches(string loginBranchNo, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string status, string query, int? pageIndex, int? pageSize, out int total, string loginTradeType = "", string isRptQuery = "0", string queryType = "")
        {
            // Placeholder so the out parameter is assigned; the real count replaces it further
            // down.
            total = 1;
            var branchs = Repository.t_bd_branch_info.AsQueryable();
            // Only an empty or null status hides closed branches; any other status value keeps
            // them, and the value itself is never compared.
            if (null == status || string.IsNullOrEmpty(status))
            {
                branchs = branchs.Where(b => b.IsClose != "1");
            }

            // query, clsNo, areaNo and loginBranchNo must not be null, because each is trimmed
            // before it is tested.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                branchs = branchs.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                branchs = branchs.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            //如果分店分组不为空，并且登录角色为分组，则根据分组来搜索
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Matches on the leading areaNo.Length characters of the class number, e.g. areaNo
                // "01" keeps class "0102" but not "0201".
                branchs = branchs.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
            }
            else
            {
                //不是总部
                if (loginBranchNo.Trim() != "0000") //这个应该无法取消，必须保留，否则接入代理后配送计划把总部的给删掉，不能生成配送单
                {
                    //加盟商申请委托配送只能取设定范围中的
                    if (loginTradeType == "1")
                    {
                        // Keeps branches whose first four characters are the login branch, or
                        // whose header is the login branch.
                        branchs = branchs.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        //如果是查询是查看被表
                        if (isRptQuery == "0")
                        {
                            // Only the login branch and branches numbered under it, e.g. login
                            // "0012" keeps "0012" and "001201".
                            branchs = branchs.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                        else
                        {//查看被待依办吃依办是不受委托配送标识的限制的
                            // A subquery holding the login branch's header, used inside the next
                            // filter rather than loaded on its own.
                            var branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header);
                            branchs = branchs.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Pipe-separated trade types, e.g. "1|2" keeps branches of type 1 or 2.
                var arr = contrainTradeTypes.Split('|').ToList();
                branchs = branchs.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // Inner join to four-character branches, so a branch survives only if the branch
                // named by its first four characters has a trade type outside the list.
                branchs = branchs
                   .Join(
                       Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type))
                       , q1 => q1.branch_no.Trim().Substring(0, 4)
                       , r => r.branch_no.Trim()
                       , (q1, r) => q1);
            }

            if (!string.IsNullOrEmpty(queryType))
            {
                branchs = branchs.Where(s => s.trade_type == queryType.Trim());
            }



            var query1 = Repository.t_bd_branch_info.
                         Where(s => s.branch_no != "" && s.branch_no != null);


            // Left join: a branch with no matching apply branch still appears, with null apply
            // fields.
            var list = branchs
                .GroupJoin(query1, t => t.apply_branch_no, v => v.branch_no, (t, left1) => new { t, left1 }).
                SelectMany(@t => @t.left1.DefaultIfEmpty(),
                    (@t, l1) => new BranchDTO()
                    {
                        id = @t.t.branch_no,
                        name = @t.t.branch_name,
                        man = @t.t.branch_man,
                        tel = @t.t.branch_tel,
                        apply_branch_no = l1.branch_no,
                        apply_branch_name = l1.branch_name
                    });

            // Counted before paging, so total is the full number of matches.
            total = list.Count();
            // pageIndex is 1-based, e.g. page 2 of size 20 skips 20 and takes 20; ordering by id
            // only happens when paging.
            if (pageIndex != null && pageSize != null)
                list = list.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);

            return list.ToList();
        }
        #endregion
    }
}
