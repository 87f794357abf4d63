/*
 * Lists approved sheet headers whose receiving branch falls within the caller's scope, one page at
 * a time, as DTO objects. Filters are built as a list of predicates on t_im_sheet_master, covering
 * type, optional number search, branch scope, approval, order status and an optional day window.
 * The list goes to Repository.Query with the paging values, and Query also sets total. The rows
 * then pass through Convert2SheetNoOnWareHouseDTO1, SortSheetNoList and SelecDtoBySheetDay, in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService

    {
        public List<object> QuerySheetNoListOnWareHouseForMD(string sheetType, string loginBranchNo, string tradeType, string query
    , int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null, string sort = null, bool asc = false)
        {
            total = 0;

            #region 查询条件
            List<Expression<Func<t_im_sheet_master, bool>>> expressions = new List<Expression<Func<t_im_sheet_master, bool>>>();
            // Every result must match the requested sheet type and have db_no "+".
            expressions.Add(m => m.trans_no == sheetType && m.db_no == "+");
            // A query of only spaces adds no filter, and the search uses the trimmed text.
            if (!string.IsNullOrEmpty(query) && !string.IsNullOrEmpty(query.Trim()))
            {
                expressions.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            // The area view is honoured only when AreaGarritixInOut is set; otherwise the call behaves
            // as a branch view.
            if (!AreaGarritixInOut && isArea)
                isArea = false;
            // Only login branch "0000" can widen its scope; any other branch is held to its own
            // prefix.
            if (loginBranchNo == "0000")
            {
                if (isArea)
                {
                    if (!AreaGarritixInOut)
                    {
                        expressions.Add(m => m.d_branch_no.Substring(0, 4) == loginBranchNo || m.d_branch_no.StartsWith(loginBranchNo));
                    }
                    else
                    {

                        // 根据用户登录信息找到该用户所有职权的营销中心列表和相信的门店和仓库
                        IOperGrantService operGrantService = new OperGrantService();
                        // The scope is the branches granted to this login for the area, plus the
                        // warehouses of those branches.
                        List<string> branchNoList =
                            operGrantService.GetGrantBranch(string.Empty, loginBranchNo, isArea, areaNo).GrantBranchNoList();
                        if (branchNoList != null && branchNoList.Count > 0)
                        {
                            List<string> warehouseNoList = operGrantService.GetBranchWarehouse(branchNoList).GrantBranchNoList();
                            if (warehouseNoList != null && warehouseNoList.Count > 0)
                                branchNoList.AddRange(warehouseNoList);
                        }
                        // An empty grant list makes this filter match no sheet.
                        expressions.Add(m => branchNoList.Contains(m.d_branch_no));
                    }
                }
                else
                {
                    // When GarritixInOut is set, login branch "0000" gets no branch filter and sees
                    // sheets for every receiving branch.
                    if (!GarritixInOut)
                    {
                        expressions.Add(m => m.d_branch_no.Substring(0, 4) == loginBranchNo || m.d_branch_no.StartsWith(loginBranchNo));
                    }
                }
            }
            else
            {
                // Receiving branches are matched by prefix: login "0101" matches "0101" and
                // "010105".
                expressions.Add(m => m.d_branch_no.Substring(0, 4) == loginBranchNo || m.d_branch_no.StartsWith(loginBranchNo));
            }
            expressions.Add(m => m.approve_flag == "1");
            // Only statuses null, "0", "1" and "3" pass.
            expressions.Add(m => m.order_status == null || m.order_status == "0" || m.order_status == "1" || m.order_status == "3");
            //合并的天数
            var in_sheet_day = sysSetSrv.GetSystemValByVarId("in_sheet_day", null, true);
            if (!string.IsNullOrEmpty(in_sheet_day))
            {
                // A setting of "30" keeps sheets with work_date on or after the date 30 days
                // before today; a non-numeric value makes int.Parse throw.
                var dtFrom = DateTime.Today.AddDays(-int.Parse(in_sheet_day));
                expressions.Add(m => m.work_date >= dtFrom);
            }
            #endregion

            var list = Repository.Query<t_im_sheet_master, DateTime?>(expressions, m => m.work_date, false, pageIndex, pageSize, out total).OrderByDescending(t => t.oper_date).OrderByDescending(p => p.work_date);
            List<object> dtos = Convert2SheetNoOnWareHouseDTO1(list);
            dtos = SortSheetNoList(dtos, sort, asc);
            dtos = SelecDtoBySheetDay(dtos);
            return dtos;
        }
    }
}
