/*
 * Answers shared lookup questions against Repository using LINQ to Entities: branch flags,
 * code-table entries and travel guides. The branch checks treat a flag column holding "1" as yes.
 * The code-table lookup returns id/name pairs with an "ALL" entry first. The guide queries match
 * by substring, map rows to GuidesDTO and can return one page. The methods share only Repository
 * and can be called in any order.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Rtm;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公用查询Service
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>
        /// 机构是否可以线下支付
        /// </summary>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public bool isBranchPay(string branchNo)
        {
            // Only the first matching branch's isBranchPay value is read.
            var t = Repository.t_bd_branch_info.Where(e => e.branch_no == branchNo).DefaultIfEmpty().Select(p => p.isBranchPay);

            if (t.Any())
            {
                // A value of "1" gives true; "0", null or no matching branch gives false.
                if (t.FirstOrDefault() == "1")
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 根据类型编号查询码表
        /// </summary>
        /// <param name="typeno"></param>
        /// <returns></returns>
        public List<BaseCodeDTO> QueryBaseCodeByTypeNo(string typeno) 
        {
            List<BaseCodeDTO> j = new List<BaseCodeDTO>();
            List<string> ls = new List<string>();
            IQueryable<t_bd_base_code> sql;
            // Codes "D", "B" and "E" are left out for every type number.
            ls.Add("D");  
            ls.Add("B");
            ls.Add("E");
            var t = Repository.t_bd_base_code.Where(e => e.type_no == typeno && !ls.Contains(e.code_id));

            sql = t.Select(b => b);

             if (sql.Any())
               {
                     // Each row becomes a DTO with id from code_id and name from code_name;
                     // AddRange runs the query.
                     j.AddRange(sql.Select(e => new BaseCodeDTO { id = e.code_id, name = e.code_name }));
                }

                BaseCodeDTO query = new BaseCodeDTO();
                query.id = "ALL";
                query.name = "ALL";
                // "ALL" goes at index 0 even when nothing matched, so the list always has at least
                // one entry.
                j.Insert(0, query);
                List<BaseCodeDTO> js = j;
                return js;

        }

        /// <summary>
        /// 查询branch_info
        /// </summary>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        public bool branchIsSupVisible(string currentBranchNo)
        {
            bool i = true;
            // An empty string or "0000" skips the lookup and keeps true; null is not equal to "",
            // so it still reaches the query.
            if (currentBranchNo != "" && currentBranchNo != "0000")
            {
                // The result is true only when a branch with this number has isSupVisible set to
                // "1".
                int j = Repository.t_bd_branch_info.Where(e => e.isSupVisible == "1" && e.branch_no == currentBranchNo).ToList().Count();
                if (j > 0)
                {
                    i = true;
                }
                else
                {
                    i = false;
                }
            }

            return i;
        }
        #region 导游信息查询
        /// <summary>
        /// 根据编号查询导游
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<GuidesDTO> QueryGuideById(string id, string loginBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, string currentOperId)
        {
            // A blank or whitespace-only id returns null rather than an empty list.
            if (string.IsNullOrEmpty(id.Trim()))return null;

            // Contains matches substrings, so id "12" also finds guide "0120".
            var t = Repository.t_bd_travel_guide.Where(b => b.guide_no.Contains(id.Trim()));

            // This is a left join to the guide classes. No class field is projected, but a guide
            // is repeated once for each class row that matches it.
            return t.GroupJoin(Repository.t_bd_travel_guide_cls,
               p => p.guide_cls_no,
               b => b.guide_cls_no,
               (p, left1) => new { p = p, left1 = left1 })
               .SelectMany(p => p.left1.DefaultIfEmpty(),
               (p, l1) => new GuidesDTO
               {
                   guide_no = p.p.guide_no,
                   guide_name = p.p.guide_name,
                   sex = p.p.sex,
                   phone=p.p.phone,
                  
               }).ToList();
        }

        /// <summary>
        /// 根据条件查询导游
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public List<GuidesDTO> QueryGuides(string loginBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, string currentOperId, string query, int? pageIndex, int? pageSize, out int total)
        {
            // total is set to the matching row count once the filter is applied.
            total = 1;


            var t = Repository.t_bd_travel_guide.Where(b => true);
            // The filter applies only when the trimmed query has text; it matches a substring of
            // either the number or the name.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                t = t.Where(e => e.guide_no.Contains(query.Trim()) || e.guide_name.Contains(query.Trim()));
            }
            // The count is taken before paging, so total is the number of matching rows, not the
            // size of the page.
            total = t.Count();
            var g = t.Select(e => new GuidesDTO
            {                
                guide_no = e.guide_no,
                guide_name = e.guide_name,
                sex = e.sex == "0" ? "男" : "女",              
                phone = e.phone,             
            });

            // Paging needs both values, and pageIndex starts at 1. For example, pageIndex 3 with
            // pageSize 20 skips 40 rows and takes 20. Results are sorted by guide number only when
            // paging.
            if (pageIndex.HasValue && pageSize.HasValue)
                g = g.OrderBy(i => i.guide_no).Skip((pageSize.Value * (pageIndex.Value - 1))).Take(pageSize.Value);

            return g.ToList();
        }
        #endregion
    }
}
