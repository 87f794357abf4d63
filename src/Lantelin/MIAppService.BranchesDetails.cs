/*
 * Narrows branch queries by area or by the logged-in branch, builds area DTOs from branch-area
 * rows, and lists a sheet's detail rows with sorting and paging. The two branch-filter overrides
 * start from the base class's condition list and append one predicate, chosen from isArea, areaNo
 * and the "loginBranchNo" parameter. GetDetails loads every detail row through GetDetailBySql,
 * sorts the rows in memory, counts them and then cuts out one page.
 */
using System;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 物流分配
    /// </summary>
    public partial class MIAppService
    {
        /// <summary>
		/// 构造网点查询条件
		/// </summary>
		/// <param name="isArea">是否地区</param>
		/// <param name="areaNo">地区编号</param>
		/// <param name="queryParams">查询参数</param>
		/// <returns>网点查询条件</returns>
		public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            var whereLambdas = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // A missing key yields "", which is not "0000", so it takes the per-branch prefix
            // branch below.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            // areaNo is only trimmed when isArea is true, so it must then be non-null; a
            // whitespace-only areaNo falls through to the login-branch rules.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Requires an exact match on the trimmed class number, unlike
                // CreateBranchWhereExpression, which matches by prefix.
                whereLambdas.Add(e => e.branch_clsno == areaNo.Trim() && e.branch_header == "0000");
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    // Compares the first four characters of branch_no, so login "0101" matches
                    // branch "010123".
                    whereLambdas.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
                else
                {
                    // Login branch "0000" sees only branches whose header is "0000".
                    whereLambdas.Add(e => e.branch_header == "0000");
                }
            }
            return whereLambdas;
        }

        /// <summary>
        /// 构造网点查询条件
        /// </summary>
        /// <param name="isArea">是否地区</param>
        /// <param name="areaNo">地区编号</param>
        /// <param name="queryParams">查询参数</param>
        /// <returns>网点查询条件</returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            var whereLambdas = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";
            // Same area and login split as CreateBranchByIdWhereExpression, but it also honours
            // tradeType and excludes trade_type "1" in the header cases.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Prefix match, so area "01" also takes "0101" and "0102".
                whereLambdas.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.branch_header == "0000" && e.trade_type != "1");
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    // tradeType "1" adds nothing here, leaving only the base conditions.
                    if (tradeType == "1")
                    {
                        // 接单&&出单合并后,出单类型的用户不用按分公司限制
                    }
                    else
                    {
                        whereLambdas.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    whereLambdas.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                }
            }
            return whereLambdas;
        }

        /// <summary>
        /// 构造查询视图并返回派件区域列表数据传输对象
        /// </summary>
        /// <param name="query">派件区域列表查询集</param>
        /// <param name="queryParams">自定义参数</param>
        /// <returns>派件区域列表数据传输对象</returns>
        /// <remarks>
        /// * 不允许在子类里直接调用本方法返回给客户端，而应该调用本类中更高抽象层次的公开过程
        /// </remarks>
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, dynamic> queryParams)
        {
            IQueryable<BranchAreaDTO> branchAreas;
            // 部门编号
            string pid = queryParams.ContainsKey("pid") ? queryParams["pid"].ToObject<string>() : "";
            // An empty or missing pid keeps every area row.
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            // 构造 派件区域 查询视图
            branchAreas = query.Distinct().Select(c => new BranchAreaDTO()
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim()
            });
            // The query runs only here; Distinct applies to the area rows before projection.
            return branchAreas.ToList();
        }


        /// <summary>
        /// 构造主单DTO
        /// </summary>
        /// <param name="master">主单</param>
        /// <returns>主单DTO</returns>
        protected override MIMasterDTO GetMasterDTO(t_ms_sheet_master master)
        {
            // No field of master is copied; the DTO has default values.
            return new MIMasterDTO();
        }

        /// <summary>
        /// 明细单列表查询
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <param name="pageIndex">第几页 默认第1页</param>
        /// <param name="pageSize">每页记录数 默认15条</param>
        /// <param name="sort">排序字段</param>
        /// <param name="asc">是否升序</param>
        /// <param name="total">明细单总数</param>
        /// <returns>明细单列表 </returns>
        public override List<MIDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            // Zero passes this check and is later treated like page 1.
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">0"));
            var detailDTOS = new List<MIDetailDTO>();

            // A null or empty result leaves detailDTOS empty, so total becomes 0.
            var tempList = GetDetailBySql(sheetNo);
            if (tempList != null && tempList.Any())
            {
                detailDTOS.AddRange(tempList);
            }

            // 排序     
            detailDTOS = OrderByDetailDTOList(detailDTOS)(sort)(asc);
            // total counts every row before paging, so the caller can work out the page count.
            total = detailDTOS.Count;
            // Paging happens only when both values are given; otherwise the whole sorted list is
            // returned.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex 3 with pageSize 15 skips 30 rows and takes rows 31 to 45; pageIndex 0
                // skips nothing.
                detailDTOS = detailDTOS.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList();
            }
            return detailDTOS;
        }
    }
}
