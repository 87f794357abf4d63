/*
 * Looks up voucher data for import, branching on a sheet type code: "AP" reads the t_ms_sheet
 * tables and "PI" the t_pm_sheet tables. ImportVoucherOrderDetails pages through the detail rows
 * of one sheet number and converts them to LliaoBackDetailDTO items. QuerySheetNoList pages
 * through approved master rows to list the sheet numbers that can be picked. Both build a list of
 * predicate expressions for Repository.Query, which also sets the out total. Any other sheet type
 * yields an empty list with a total of zero.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    #region 内配退明细

    public partial class LliaoBackAppService
    {
        #region ImportVoucherOrderDetails
        /// <summary>
        /// Returns one page of detail rows for voucherNo, keyed on row_id. It passes true with that
        /// key, while QuerySheetNoList passes false with sheet_no.
        /// </summary>
        public List<LliaoBackDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo)) throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType)) throw new ArgumentNullException("sheetType");
            // A null pageIndex or pageSize passes these checks and goes to Repository.Query
            // unchanged. A pageIndex of 0 is accepted, but a pageSize of 0 throws.
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<LliaoBackDetailDTO> details = new List<LliaoBackDetailDTO>();
            switch (sheetType)
            {
                case "AP":
                    List<Expression<Func<t_ms_sheet_detail, bool>>> predKcbList = new List<Expression<Func<t_ms_sheet_detail, bool>>>();
                    predKcbList.Add(d => d.sheet_no == voucherNo);
                    var orderListKcb = Repository.Query<t_ms_sheet_detail, decimal?>(predKcbList, d => d.row_id, true, pageIndex, pageSize, out total);
                    //对orderList进行转换数据
                    var fetchDetailsKcb = ConvertVoucher2DetailDTO(orderListKcb);
                    // The converted rows are appended only when the result is non-null and
                    // non-empty, so a null conversion still returns an empty list rather than
                    // null.
                    if (fetchDetailsKcb != null && fetchDetailsKcb.Count > 0)
                    {
                        details.AddRange(fetchDetailsKcb);
                    }
                    return details;
                case "PI":
                    List<Expression<Func<t_pm_sheet_detail, bool>>> predPbList = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                    predPbList.Add(d => d.sheet_no == voucherNo);
                    var orderListPb = Repository.Query<t_pm_sheet_detail, decimal?>(predPbList, d => d.row_id, true, pageIndex, pageSize, out total);
                    //对orderList进行转换数据
                    var fetchDetailsPb = ConvertVoucher2DetailDTO(orderListPb);
                    if (fetchDetailsPb != null && fetchDetailsPb.Count > 0)
                    {
                        details.AddRange(fetchDetailsPb);
                    }
                    return details;
            }
            // Reached only when sheetType matches neither case; the out parameter must still be
            // assigned before the method returns.
            total = 0;
            return details;
        }
        #endregion

        #region QuerySheetNoList
        /// <summary>
        /// Unlike ImportVoucherOrderDetails, no argument is validated here, and tradeType is never
        /// read.
        /// </summary>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<object> list = new List<object>();
            switch (sheetType)
            {
                case "AP":
                    List<Expression<Func<t_ms_sheet_master, bool>>> predKcbList = new List<Expression<Func<t_ms_sheet_master, bool>>>();
                    // trans_no is compared with the sheetType string itself, so in this branch
                    // only masters whose trans_no is "AP" qualify.
                    predKcbList.Add(m => m.trans_no == sheetType);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        // The query is trimmed before the Contains match, so "  X1 " matches sheet
                        // numbers containing "X1". A blank or whitespace query adds no sheet_no
                        // filter.
                        predKcbList.Add(m => m.sheet_no.Contains(query.Trim()));
                    }
                    // Only masters with approve_flag "1" and an order_status of "0", "1", "3" or
                    // null are offered; "2" or any other status is excluded.
                    predKcbList.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                    var orderListKcb = Repository.Query<t_ms_sheet_master, string>(predKcbList, m => m.sheet_no, false, pageIndex, pageSize, out total);
                    list = Convert2SheetNoDTO(orderListKcb);
                    return list;
                case "PI":
                    List<Expression<Func<t_pm_sheet_master, bool>>> predPbList = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                    // Same filters as the "AP" branch, applied to the t_pm_sheet_master table,
                    // where trans_no must equal "PI".
                    predPbList.Add(m => m.trans_no == sheetType);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        predPbList.Add(m => m.sheet_no.Contains(query.Trim()));
                    }
                    predPbList.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                    var orderListPb = Repository.Query<t_pm_sheet_master, string>(predPbList, m => m.sheet_no, false, pageIndex, pageSize, out total);
                    list = Convert2SheetNoDTO(orderListPb);
                    return list;
            }
            total = 0;
            return list;
        }
        #endregion
        #region CreatePosPrintContent
        #endregion
    }
    #endregion
}
