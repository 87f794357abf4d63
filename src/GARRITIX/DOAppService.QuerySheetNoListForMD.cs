using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 配送出库单
    /// </summary>
    public partial class DOAppService
    {
        /// <summary>
        /// 配送单合并显示
        /// </summary>
        /// <param name="dtos"></param>
        /// <returns></returns>
        public List<object> SelecDtoBySheetDay(List<object> dtos)
        {
            //合并的天数
            var in_sheet_day = sysSetSrv.GetSystemValByVarId("in_sheet_day", null, true);
            // An empty or missing in_sheet_day setting means no day limit.
            if (!string.IsNullOrEmpty(in_sheet_day))
            {
                // in_sheet_day must be a whole number, since int.Parse throws otherwise. With 7,
                // only sheets whose work_date is on or after midnight seven days before today are
                // kept.
                var dtFrom = DateTime.Today.AddDays(-int.Parse(in_sheet_day));
                // Every item must be a GARRITIXSheetNoDTO1, otherwise the cast yields null and reading
                // work_date throws.
                dtos = dtos.Where(p => (p as GARRITIXSheetNoDTO1).work_date >= dtFrom).ToList();
            }
            return dtos;
        }

        /// <summary>
        /// 查询单号列表
        /// </summary>
        /// <param name="sheetType">单据类型</param>
        /// <param name="loginBranchNo">登录门店</param>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">页码</param> 
        /// <param name="pageSize">每页记录数</param>
        /// <param name="total">总记录数</param>
        /// <returns></returns> 
        public override List<object> QuerySheetNoListForMD(string sheetType, string loginBranchNo, string tradeType, string query, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null, string sort = null, bool asc = false)
        {
            total = 0;
            //组装搜索条件
            var searchList = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, bool>>>();

            //单据类型
            searchList.Add(m => m.trans_no == sheetType && m.db_no == "+");

            //单号
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // query must be non-null because Trim is called on it. The text is matched against
                // either the sheet number or the memo.
                searchList.Add(m => m.sheet_no.Contains(query.Trim()) || m.memo.Contains(query.Trim()));
            }
            // Area scoping applies only when AreaGarritixInOut is on. With it off, the call is handled
            // as a plain branch query.
            if (!AreaGarritixInOut && isArea)
                isArea = false;
            //门店权限
            if (loginBranchNo == "0000")
            {
                // For the 0000 login, area mode matches the branches granted for the area,
                // while non-area mode adds a branch filter only when GarritixInOut is off.
                if (isArea)
                {
                    if (!AreaGarritixInOut)
                    {
                        searchList.Add(m => m.branch_no.Substring(0, 4) == loginBranchNo);
                    }
                    else
                    {
                        var operGrantSrv = new OperGrantService();
                        List<string> branchNoList = operGrantSrv.GetGrantBranch(string.Empty, "0000", isArea, areaNo).GrantBranchNoList();
                        searchList.Add(m => branchNoList.Contains(m.d_branch_no));
                    }

                }
                else
                {
                    if (!GarritixInOut)
                    {
                        searchList.Add(m => m.branch_no.Substring(0, 4) == loginBranchNo);
                    }
                }
            }
            else
            {
                // Any other login sees only sheets whose branch_no starts with its own branch
                // code, e.g. login 0012 matches 001201.
                searchList.Add(m => m.branch_no.Substring(0, 4) == loginBranchNo);
            }

            //审核标志
            searchList.Add(m => m.approve_flag == "1");

            //单据状态
            searchList.Add(m => m.order_status == null
                                || m.order_status == "0"
                                || m.order_status == "1"
                                || m.order_status == "3"
                );

            //合并的天数
            var in_sheet_day = sysSetSrv.GetSystemValByVarId("in_sheet_day", null, true);
            if (!string.IsNullOrEmpty(in_sheet_day))
            {
                var dtFrom = DateTime.Today.AddDays(-int.Parse(in_sheet_day));
                searchList.Add(m => m.work_date >= dtFrom);
            }

            var result = Repository.Query(searchList, m => m.work_date, false, pageIndex, pageSize, out total);

            var ordered = result.OrderByDescending(t => t.oper_date).OrderByDescending(p => p.work_date);

            var list = Convert2SheetNoDTO1(ordered);
            // sort and asc reorder the converted page after the database ordering.
            list = SortSheetNoList(list, sort, asc);

            list = SelecDtoBySheetDay(list);
            return list;
        }
    }
}
