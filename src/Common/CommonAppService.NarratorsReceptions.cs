/*
 * Serves autocomplete controls and management lists for narrators, travel receptions and
 * provinces. Each method filters a repository table by a substring match and projects the rows
 * into DTOs. Autocomplete methods return null for blank input and otherwise return every match,
 * unpaged. List methods count all matches into total, then order and page only when both a page
 * index and a page size are given. Reception queries are limited to the branch numbers from
 * QueryBranch unless the operator id is "1001"; narrator and province queries are not limited by
 * branch.
 */
using Microsoft.Win32;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公用
    /// </summary>
    public partial class CommonAppService
    {
        #region 解说员项目自动完成控件使用

        /// <summary>
        /// 根据解说员姓名查询解说员信息
        /// </summary>
        /// <param name="id">解说员姓名</param>
        /// <param name="loginBranchNo">当前操作员登录的门店/区域编码</param>
        /// <param name="currentBranchTradeType">当前操作员登录的门店/区域类型</param>
        /// <param name="isAreaLogin">当前操作员登录的门店/区域是否是区域</param>
        /// <param name="currentAreaNo">当前操作员所属区域编码</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <returns></returns>
        public List<NarratorDTO> QueryNarratorById(string id, string loginBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, string currentOperId)
        {
            // Input that is empty or only whitespace returns null, not an empty list, so callers
            // must handle a null result.
            if (string.IsNullOrEmpty(id.Trim())) return null;

            var list = Repository.t_bd_travel_narrator.Where(b => b.narrator_no.Contains(id.Trim()));

            // A sex value of "0" maps to the first label; any other stored value, including null,
            // maps to the second.
            var finalResult = list.Select(t => new NarratorDTO() { narrator_no = t.narrator_no, narrator_name = t.narrator_name, sex = (t.sex == "0" ? "男" : "女") ,phone=t.phone});
            return finalResult.ToList();
        }

        #endregion

        #region 解说员管理-列表-查询

        /// <summary>
        /// 管理-列表-查询
        /// </summary>
        /// <param name="loginBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="currentOperId"></param>
        /// <returns></returns>
        public List<NarratorDTO> QueryNarrator(string loginBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, string currentOperId,string query, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            // The always-true filter turns the table into a query that the optional text filter
            // below can be chained onto.
            var result = Repository.t_bd_travel_narrator.Where(b => true);
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // A row matches if the trimmed text occurs anywhere in either the narrator number
                // or the name.
                result = result.Where(e => e.narrator_no.Contains(query.Trim()) || e.narrator_name.Contains(query.Trim()));
            }

            var finalResult =result.Select(t => new NarratorDTO() { narrator_no = t.narrator_no, narrator_name = t.narrator_name, sex = (t.sex == "0" ? "男" : "女"),phone=t.phone });

            // Total is counted after filtering but before paging, so it reports every match rather
            // than the size of the returned page.
            total = finalResult.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Pages are one-based: with pageIndex 3 and pageSize 10, the query skips 10 * (3 -
                // 1) = 20 rows and takes the next 10. Ordering by number keeps the pages stable
                // from one request to the next.
                finalResult = finalResult.OrderBy(i => i.narrator_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            
            return finalResult.ToList();
        }
        #endregion

        #region 接团单自动完成控件使用

        /// <summary>
        /// 根据接团单编号查询接团单号信息
        /// </summary>
        /// <param name="id">接团单编号</param>
        /// <param name="loginBranchNo">当前操作员登录的门店/区域编码</param>
        /// <param name="currentBranchTradeType">当前操作员登录的门店/区域类型</param>
        /// <param name="isAreaLogin">当前操作员登录的门店/区域是否是区域</param>
        /// <param name="currentAreaNo">当前操作员所属区域编码</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <returns></returns>
        public List<ReceptionDTO> QueryReceptionById(string id, string loginBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, string currentOperId)
        {
            if (string.IsNullOrEmpty(id.Trim())) return null;

            var list = Repository.t_rm_travel_reception.Where(b => b.reception_no.Contains(id.Trim()));

            // An operator id other than "1001" only sees receptions whose branch_no is among the
            // branch ids that QueryBranch returns for the same login context.
            if (currentOperId != "1001")
            {
                // The branch ids are loaded into a list first, so the filter below tests
                // membership against fixed values.
                List<string> branchNos = QueryBranch(loginBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId).Select(t => t.id).ToList();
                list = list.Where(b => branchNos.Contains(b.branch_no));
            }

            var finalResult = list.Select(t => new ReceptionDTO() { reception_no=t.reception_no,branch_no=t.branch_no,memo=t.memo});
            return finalResult.ToList();
        }

        #endregion

        #region 接团单管理-列表-查询

        /// <summary>
        /// 管理-列表-查询
        /// </summary>
        /// <param name="loginBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="currentOperId"></param>
        /// <returns></returns>
        public List<ReceptionDTO> QueryReception(string loginBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, string currentOperId, string query, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            var result = Repository.t_rm_travel_reception.Where(b => true);

            if (currentOperId != "1001")
            {
                List<string> list = QueryBranch(loginBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId).Select(t => t.id).ToList();
                // This restarts from the full table, which is equivalent because the earlier query
                // had no filter; the text filter below is then applied on top of the branch
                // restriction.
                result = Repository.t_rm_travel_reception.Where(b => list.Contains(b.branch_no));
            }

            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // Matches on the reception number or the memo text.
                result = result.Where(e => e.reception_no.Contains(query.Trim())|| e.memo.Contains(query.Trim()));
            }

            var finalResult = result.Select(t => new ReceptionDTO() { reception_no = t.reception_no, branch_no = t.branch_no, memo = t.memo });

            total = finalResult.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Paging works as in QueryNarrator: one-based pages, ordered by reception number,
                // with the total counted beforehand.
                finalResult = finalResult.OrderBy(i => i.reception_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            
            return finalResult.ToList();
        }
        #endregion

        #region 省份自动完成控件使用
		
		/// <summary>
        /// 根据代码查找省份，并返回服务DTO数组
        /// </summary>
        /// <param name="id">省份代码</param>
        /// <param name="branchNo"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <returns>服务DTO数组</returns>
        public List<ProvinceDTO> QueryProvinceById(string id, string branchNo, bool isArea, string areaNo)
        {
            if (string.IsNullOrEmpty(id.Trim())) return null;

            // Matches any province whose code contains the trimmed input. Unlike the reception
            // lookups, no branch or area filter is applied.
            var list = Repository.t_bd_province_info.Where(b => b.province_no.Contains(id.Trim()));

            var finalResult = list.Select(t => new ProvinceDTO() { province_no = t.province_no, province_name = t.province_name });
            return finalResult.ToList();
        }

        #endregion
    }
}
