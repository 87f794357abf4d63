using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.GARRITIX;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// The source sheets a direct-delivery order (ZO) is made from: approved requisitions (DY,
    /// t_pm_sheet_master) and earlier orders (ZO, t_zm_sheet_master), listed for the picker and
    /// read line by line into new order lines.
    /// </summary>
    public partial class ZOAppService
    {
        /// <summary>
        /// 要货单列表: the approved requisitions still open (order_status 0 or 1) whose number
        /// contains the query, of the login branch, of the area's branches for an area login, or
        /// of every branch at the head office; whether an order has taken each in; sorted by the
        /// column named (newest number first otherwise) and paged.
        /// </summary>
        private List<DOVoucherNoDTO> QuerySheetNoListForDY(string tradeType, string curBranchNo, bool isArea, string areaNo, string query, string orderBy, bool asc,
            int? pageIndex, int? pageSize, out int total, string sort = null)
        {
            IQueryable<t_pm_sheet_master> masters = Repository.t_pm_sheet_master.Where(m => m.trans_no == "DY" && m.approve_flag == "1"
                && (m.order_status == "0" || m.order_status == "1"));
            if (curBranchNo != "0000" || isArea)
            {
                IQueryable<string> branches = BranchesInScope(curBranchNo, areaNo);
                masters = masters.Where(m => branches.Contains(m.branch_no));
            }
            if (!string.IsNullOrEmpty(query))
                masters = masters.Where(m => m.sheet_no.Contains(query));
            IQueryable<DOVoucherNoDTO> dtos = from m in masters
                                              join b in Repository.t_bd_branch_info on m.branch_no equals b.branch_no into bs
                                              from b in bs.DefaultIfEmpty()
                                              join d in Repository.t_bd_branch_info on m.d_branch_no equals d.branch_no into ds
                                              from d in ds.DefaultIfEmpty()
                                              join s in Repository.t_bd_supcust_info on m.supcust_no equals s.supcust_no into ss
                                              from s in ss.DefaultIfEmpty()
                                              let used = Repository.t_zm_sheet_master.Any(z => z.voucher_no == m.sheet_no)
                                              select new DOVoucherNoDTO
                                              {
                                                  sheet_no = m.sheet_no,
                                                  trans_no = m.trans_no,
                                                  branch_no = m.branch_no,
                                                  branch_name = b.branch_name,
                                                  d_branch_no = m.d_branch_no,
                                                  d_branch_name = d.branch_name,
                                                  supply_no = m.supcust_no,
                                                  supply_name = s.sup_name,
                                                  order_status = m.order_status,
                                                  memo = m.memo,
                                                  work_date = m.work_date,
                                                  Used_Voucher = used ? "1" : "0",
                                                  Used_VoucherText = used ? "已引用" : "未引用"
                                              };
            return Page(SortSheetNoListDY(dtos.OrderByDescending(d => d.sheet_no), sort ?? orderBy, asc), pageIndex, pageSize, out total);
        }

        /// <summary>
        /// 直配订单列表: approved orders, still open (order_status 0 or 1) unless allstatus,
        /// whose number contains the query, in the login branch's scope as for requisitions.
        /// </summary>
        private List<DOVoucherNoDTO> QuerySheetNoListForZO(string tradeType, string curBranchNo, bool isArea, string areaNo, string query, string orderBy, bool asc,
            int? pageIndex, int? pageSize, out int total, string sort = null, bool allstatus = false)
        {
            IQueryable<t_zm_sheet_master> masters = Repository.t_zm_sheet_master.Where(m => m.approve_flag == "1");
            if (!allstatus)
                masters = masters.Where(m => m.order_status == "0" || m.order_status == "1");
            if (curBranchNo != "0000" || isArea)
            {
                IQueryable<string> branches = BranchesInScope(curBranchNo, areaNo);
                masters = masters.Where(m => branches.Contains(m.branch_no));
            }
            if (!string.IsNullOrEmpty(query))
                masters = masters.Where(m => m.sheet_no.Contains(query));
            IQueryable<DOVoucherNoDTO> dtos = from m in masters
                                              join b in Repository.t_bd_branch_info on m.branch_no equals b.branch_no into bs
                                              from b in bs.DefaultIfEmpty()
                                              join d in Repository.t_bd_branch_info on m.out_branch_no equals d.branch_no into ds
                                              from d in ds.DefaultIfEmpty()
                                              join s in Repository.t_bd_supcust_info on m.supcust_no equals s.supcust_no into ss
                                              from s in ss.DefaultIfEmpty()
                                              let used = Repository.t_zm_sheet_master.Any(z => z.voucher_no == m.sheet_no)
                                              select new DOVoucherNoDTO
                                              {
                                                  sheet_no = m.sheet_no,
                                                  trans_no = m.trans_no,
                                                  branch_no = m.branch_no,
                                                  branch_name = b.branch_name,
                                                  d_branch_no = m.out_branch_no,
                                                  d_branch_name = d.branch_name,
                                                  supply_no = m.supcust_no,
                                                  supply_name = s.sup_name,
                                                  order_status = m.order_status,
                                                  memo = m.memo,
                                                  work_date = m.work_date,
                                                  Used_Voucher = used ? "1" : "0",
                                                  Used_VoucherText = used ? "已引用" : "未引用"
                                              };
            return Page(SortSheetNoListZO(dtos.OrderByDescending(d => d.sheet_no), sort ?? orderBy, asc), pageIndex, pageSize, out total);
        }

        /// <summary>The lines of a requisition, in row order, one page of them.</summary>
        private IQueryable<t_pm_sheet_detail> GetInnerDetailsVoucherForDY(string voucherNo, int? pageIndex, int? pageSize, out int total)
        {
            var conditions = new List<Expression<Func<t_pm_sheet_detail, bool>>> { d => d.sheet_no == voucherNo };
            return Repository.Query<t_pm_sheet_detail, decimal?>(conditions, d => d.row_id, true, pageIndex, pageSize, out total);
        }

        /// <summary>The lines of an order, in row order, one page of them.</summary>
        private IQueryable<t_zm_sheet_detail> GetInnerDetailsVoucherForZO(string voucherNo, int? pageIndex, int? pageSize, out int total)
        {
            var conditions = new List<Expression<Func<t_zm_sheet_detail, bool>>> { d => d.sheet_no == voucherNo };
            return Repository.Query<t_zm_sheet_detail, decimal?>(conditions, d => d.row_id, true, pageIndex, pageSize, out total);
        }

        /// <summary>A requisition's lines as new order lines.</summary>
        private List<ZODetailDTO> ConvertVoucher2DetailDTOForDY(IQueryable<t_pm_sheet_detail> details)
        {
            return ConvertVoucher2DetailDTO(details);
        }

        /// <summary>
        /// An order's lines as new order lines, with the stock of the receiving branch (the in
        /// branch, else the login branch).
        /// </summary>
        private List<ZODetailDTO> ConvertVoucher2DetailDTOForZO(IQueryable<t_zm_sheet_detail> details, string voucherNo, string curBranchNo, string inBranchNo, string outBranchNo)
        {
            return ConvertVoucher2DetailDTO(details, string.IsNullOrEmpty(inBranchNo) ? curBranchNo : inBranchNo);
        }

        /// <summary>Whether the item's type (combine_sta) is the one the filter names.</summary>
        private bool checkItemNoType(string itemNo, string filterItemNoType)
        {
            return Repository.t_bd_item_info.Any(i => i.item_no == itemNo && i.combine_sta == filterItemNoType);
        }

        /// <summary>
        /// The branches whose sheets the login branch picks from: the area's branches for an
        /// area login at the head office (0000), else the branch and its warehouses; at the head
        /// office without an area every branch is in scope and this is not asked.
        /// </summary>
        private IQueryable<string> BranchesInScope(string curBranchNo, string areaNo)
        {
            return curBranchNo == "0000"
                ? Repository.t_bd_branch_info.Where(b => b.branch_clsno.StartsWith(areaNo ?? "")).Select(b => b.branch_no)
                : Repository.t_bd_branch_info.Where(b => b.branch_no.StartsWith(curBranchNo)).Select(b => b.branch_no);
        }

        /// <summary>The sorted rows, one page of them (all without a page); total counts them all.</summary>
        private static List<DOVoucherNoDTO> Page(IQueryable<DOVoucherNoDTO> dtos, int? pageIndex, int? pageSize, out int total)
        {
            total = dtos.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
                dtos = dtos.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value);
            return dtos.ToList();
        }
    }
}
