/*
 * Provides two lookups for the shared application service: supplier class areas filtered by class
 * code, and open branches filtered by text, class prefix and trade types, each joined to its apply
 * branch. Both methods build a deferred query against Repository, add optional filters one at a
 * time, and run it once with ToList. The branch query also counts its rows before paging and
 * returns that count through total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;



namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共服务应用
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>
        /// 根据编码查询供方客户区域信息。
        /// </summary>
        /// <param name="isArea">是否按区域查询。</param>
        /// <param name="areaNo">区域编码。</param>
        /// <param name="id">供方客户类别编码。</param>
        /// <returns></returns>
        public List<BranchAreaDTO> QuerySupplierAreasById(bool isArea, string areaNo, string id)
        {
            // An empty or all-blank id returns null rather than an empty list, so callers must
            // handle null.
            if (string.IsNullOrEmpty(id.Trim())) { return null; }
            // Class codes are matched by substring, so id "01" matches both "0101" and "1201".
            // Only rows flagged "S" are kept.
            IQueryable<t_bd_supcust_cls> branche = Repository.Query<t_bd_supcust_cls, string>(e => e.supcust_clsno.Contains(id.Trim()) && e.supcust_flag == "S", e => e.supcust_clsno, true);
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Narrows the result to the area class itself or any class whose parent code
                // contains areaNo. This step is skipped when isArea is false or areaNo is blank.
                branche = branche.Where(e => e.supcust_clsno.Equals(areaNo.Trim()) || e.supcust_cls_parent.Contains(areaNo.Trim()));
            }
            // Sorting and projection stay inside the query, and codes and names are trimmed in the
            // result.
            IQueryable<BranchAreaDTO> qArea = branche.OrderBy(b => b.supcust_clsno)
                 .Select(b => new BranchAreaDTO
                 {
                     id = b.supcust_clsno.Trim(),
                     name = b.supcust_clsname.Trim()
                 });
            return qArea.ToList<BranchAreaDTO>();
        }

        /// <summary>
        /// 根据经销商查询配送点信息。
        /// </summary>
        /// <param name="loginBranchNo">经销商编码</param>
        /// <param name="isArea">是否按区域查询。</param>
        /// <param name="areaNo">区域编码。</param>
        /// <param name="clsNo">类别编码。</param>
        /// <param name="contrainTradeTypes">需要包含的交易商类型。</param>
        /// <param name="filterTradeTypes">需要除去的交易商类型。</param>
        /// <param name="query">查询条件。</param>
        /// <param name="pageIndex">页码。</param>
        /// <param name="pageSize">页面尺寸。</param>
        /// <param name="total">总的记录级数。</param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranchesNotlimited(string loginBranchNo, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total)
        {
            // The out parameter must be assigned here; the real count replaces this value below.
            total = 1;
            // Closed branches, those with IsClose equal to "1", are excluded before any other
            // filter.
            IQueryable<t_bd_branch_info> branche = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // The search text matches either the branch number or the branch name by
                // substring.
                branche = branche.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }

            #region 区域里面筛选
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                
                // The class filter is a prefix match, so clsNo "01" keeps both "01" and "0102".
                branche = branche.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            } 
            #endregion

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // The list is pipe-separated: "A|B" keeps only branches whose trade_type is A or
                // B.
                List<string> arr = contrainTradeTypes.Split('|').ToList();
                branche = branche.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                // Keeps a branch only when its first four number characters name a four-character
                // branch whose trade type is not in the list. With "X", branch "010102" survives
                // only if branch "0101" exists and is not of type X.
                List<string> arr = filterTradeTypes.Split('|').ToList();
                //先根据子公司抓取
                branche = branche.Join(Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !arr.Contains(t.trade_type)), q1 => q1.branch_no.Trim().Substring(0, 4), r => r.branch_no.Trim(), (q1, r) => q1);
            }
            // This is the join target for the apply branch; rows with an empty or null number are
            // left out.
            IQueryable<t_bd_branch_info> group = Repository.t_bd_branch_info.Where(s=>s.branch_no!="" && s.branch_no!=null);
            // GroupJoin followed by SelectMany with DefaultIfEmpty forms a left outer join.
            // Branches without a matching apply branch are still returned, with apply_branch_no
            // and apply_branch_name left null.
            IQueryable<BranchDTO> qch = branche.GroupJoin(
                                                      group,
                                                      t => t.apply_branch_no, b => b.branch_no,
                                                      (t, left) => new { t, left1 = left })
                                                      .SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO()
                                                      {
                                                          id = h.t.branch_no,
                                                          name = h.t.branch_name,
                                                          man = h.t.branch_man,
                                                          tel = h.t.branch_tel,
                                                          apply_branch_no = l1.branch_no,
                                                          apply_branch_name = l1.branch_name
                                                      });
            // The count is taken before paging, so total is the full filtered count, not the page
            // length.
            total = qch.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is one-based: pageSize 20 with pageIndex 3 skips 40 rows and takes 20.
                // Rows are ordered by id only here, so an unpaged result has no defined order.
                qch = qch.OrderBy(i => i.id).Skip((int)(pageSize * (pageIndex - 1))).Take((int)pageSize);
            }

            return qch.ToList<BranchDTO>();
        }


    }
}
