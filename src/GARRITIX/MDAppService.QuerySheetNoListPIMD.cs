/*
 * Builds paged lists of sheet numbers for PI purchase sheets and for MD/MF-style stock sheets.
 * Each method collects lambda filters in a list, which Repository.Query combines with the sheet_no
 * key, the paging values and the out total, then hands the resulting query to a converter that
 * shapes the returned objects. The two methods differ in how they restrict by branch.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using EVMETOR.ESHOP5.AutoMapper;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class MDAppService
    {
        /// <summary>
        /// 根据单据类型/机构获取订单列表（PI）
        /// </summary>
        /// <param name="curBranchNo">当前登录机构</param>
        /// <param name="doBranchNo">业务机构</param>
        /// <param name="isArea">是否区域</param>
        /// <param name="areaNo">区域名称</param>
        /// <param name="query">查询关键字</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="total">总共记录数</param>
        /// <returns></returns>
        public List<object> QuerySheetNoListForPI(string curBranchNo, string doBranchNo, bool isArea, string areaNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<object> result = new List<object>();

            List<Expression<Func<t_pm_sheet_master, bool>>> filters = new List<Expression<Func<t_pm_sheet_master, bool>>>();
            //加载采购订单单据
            filters.Add(m => (m.trans_no == "PI"));

            // A null, blank or whitespace-only keyword adds no sheet-number filter.
            if (!string.IsNullOrWhiteSpace(query))
            {
                // The query variable is captured by the expression, so Trim runs as part of the
                // filter rather than once beforehand.
                filters.Add(m => (m.sheet_no.Contains(query.Trim())));
            }
            // The branch filter is skipped only when all three hold: the login is "0000", isArea
            // is false, and BranchInOutByCenter returns true. For example, curBranchNo "0001"
            // always gets the filter.
            if (curBranchNo != "0000" || isArea || (!(new POSetting().BranchInOutByCenter())))
            {
                // Compares only the first four characters of both trimmed branch numbers, so
                // branch "0101A" matches doBranchNo "0101B".
                filters.Add(m => (m.branch_no.Trim().Substring(0, 4)) == (doBranchNo.Trim().Substring(0, 4)));
            }

            // Keeps only approved sheets whose order_status is "0", "1" or unset.
            filters.Add(m => (m.approve_flag == "1") && (m.order_status == "0" || m.order_status == "1" || m.order_status == null));

            IQueryable<t_pm_sheet_master> query2 = Repository.Query(filters, m => m.sheet_no, false, pageIndex, pageSize, out total);

            result = Convert2SheetNoPIDTO(query2);
            return result;
        }

        /// <summary>
        /// 根据单据类型获取订单列表（MD/MF）
        /// </summary>
        /// <param name="sheetType"> MD/MF/MP</param>
        /// <param name="loginBranchNo">登录机构编码0000-时表示整个公司</param>
        /// <param name="tradeType">单据类型</param>
        /// <param name="query">关键字查询</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页长</param>
        /// <param name="total">记录总数</param>
        /// <param name="isArea">是否区域</param>
        /// <param name="areaNo">区域编码</param>
        /// <returns>订单列表</returns>
        public List<object> QuerySheetNoListForMD(string sheetType, string loginBranchNo, string tradeType, string query, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            List<Expression<Func<t_im_sheet_master, bool>>> filters = new List<Expression<Func<t_im_sheet_master, bool>>>();
            // Restricts to the requested sheetType, and only to rows whose db_no is "+".
            filters.Add(m => (m.trans_no == sheetType) && (m.db_no == "+"));//加载配送出库或收货单据
            // A null or blank query adds no sheet-number filter.
            if (!string.IsNullOrWhiteSpace(query))
            {
                filters.Add(m => (m.sheet_no.Contains(query.Trim())));
            }
            if (loginBranchNo == "0000")
            {
                if (isArea)//区域
                {
                    IOperGrantService _operGrantService = new OperGrantService();
                    // For an area view, the allowed branches come from the grant service for
                    // "0000" and the given area.
                    List<string> branchNoList = _operGrantService.GetGrantBranch("", "0000", isArea, areaNo).GrantBranchNoList();
                    // This filters on d_branch_no, not branch_no, unlike the other branch filters
                    // in this method.
                    filters.Add(m => (branchNoList).Contains(m.d_branch_no));
                }
                else
                {
                    /*配出单据机构上没有区别*/
                    if (!GarritixInOut)
                    {
                        // When GarritixInOut is true, a "0000" login gets no branch filter and sees
                        // every branch's sheets.
                        filters.Add(m => (m.branch_no == loginBranchNo));
                    }
                }
            }
            else
            {
                // Any login other than "0000" sees only sheets whose branch_no equals its own code
                // exactly, with no prefix matching as in the PI query.
                filters.Add(m => (m.branch_no == loginBranchNo));
            }
            filters.Add(m => (m.approve_flag == "1"));
            filters.Add(m => (m.order_status == null || m.order_status == "0" || m.order_status == "1"));

            IQueryable<t_im_sheet_master> query2 = Repository.Query(filters, m => m.sheet_no, false, pageIndex, pageSize, out total);
            // Re-sorts the query returned by Repository.Query by oper_date, newest first; total
            // was already set by that earlier call.
            IOrderedQueryable<t_im_sheet_master> query3 = query2.OrderByDescending(t => t.oper_date);
            // The ordered query, not query2, is what gets converted and returned.
            List<Object> result = Convert2SheetNoDTO1(query3);
            return result;
        }
    }
}
