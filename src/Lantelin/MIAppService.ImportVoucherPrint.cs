/*
 * Supports three steps of handling an AP or PI voucher: finding candidate sheet numbers, loading
 * one sheet's detail rows as MIDetailDTO lists, and rendering a master with its details as an HTML
 * receipt. The sheet type string selects the entity pair, t_ms_sheet_* for "AP" and t_pm_sheet_*
 * for "PI". Any other value yields an empty list with total 0. Both queries pass expression
 * filters, an ordering key and optional paging to Repository.Query, which also reports a row count
 * through total. The print method shares no state with the others and only writes its markup into
 * the given PosPrintDTO.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using System.Text;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;



namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MIAppService
    {
        #region 引入单据
        /// <summary>
        /// Returns one page of detail rows for the named voucher. total receives whatever count
        /// Repository.Query reports for the filter, which is not necessarily the length of the
        /// returned page.
        /// </summary>
        public List<MIDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo)) { throw new ArgumentNullException("voucherNo"); }
            if (string.IsNullOrEmpty(sheetType)) { throw new ArgumentNullException("sheetType"); }
            // A null pageIndex or pageSize skips its check and is passed on as null. A value that
            // is given must be at least 0 for the index and above 0 for the size.
            if (pageIndex != null && pageIndex < 0) { throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0")); }
            if (pageSize != null && pageSize <= 0) { throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0")); }
            var details = new List<MIDetailDTO>();

            // Each case returns from inside its block, so control reaches the trailing assignment
            // only for a sheet type other than "AP" or "PI".
            switch (sheetType)
            {
                case "AP":
                    {
                        var condition = new List<System.Linq.Expressions.Expression<Func<t_ms_sheet_detail, bool>>>();
                        condition.Add(d => d.sheet_no == voucherNo);
                        // Rows are matched by sheet number alone and ordered by row_id.
                        IQueryable<t_ms_sheet_detail> adjusts = this.Repository.Query<t_ms_sheet_detail, decimal?>(condition, d => d.row_id, true, pageIndex, pageSize, out total);
                        var adjustDetails = this.ConvertVoucher2DetailDTO(adjusts);
                        // Because of this guard, a null or empty conversion result still returns
                        // the new empty list rather than null.
                        if (adjustDetails != null && adjustDetails.Count > 0)
                        {
                            details.AddRange(adjustDetails);
                        }
                        return details;
                    }
                case "PI":
                    {
                        var condition = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, bool>>>();
                        condition.Add(d => d.sheet_no == voucherNo);
                        IQueryable<t_pm_sheet_detail> adjusts = this.Repository.Query<t_pm_sheet_detail, decimal?>(condition, d => d.row_id, true, pageIndex, pageSize, out total);
                        var adjustDetails = ConvertVoucher2DetailDTO(adjusts);
                        if (adjustDetails != null && adjustDetails.Count > 0)
                        {
                            details.AddRange(adjustDetails);
                        }
                        return details;
                    }
            }
            // The out parameter must be set on every path, so an unknown sheet type reports 0
            // alongside the empty list.
            total = 0;
            return details;
        }
        #endregion


        #region 单据号搜索
        /// <summary>
        /// Lists sheet headers of the given type whose sheet number contains the trimmed search
        /// text, ordered by sheet_no. Like the import method, it recognises only "AP" and "PI".
        /// </summary>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            var sheetNos = new List<object>();

            switch (sheetType)
            {
                case "AP":
                    {
                        var condition = new List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, bool>>>();
                        // The sheet type code is compared with trans_no, so the same string
                        // selects both the table and the transaction kind.
                        condition.Add(m => m.trans_no == sheetType);
                        // A null, empty or whitespace-only query adds no number filter, so the
                        // remaining conditions alone decide which sheets are paged back.
                        if (!string.IsNullOrWhiteSpace(query))
                        {
                            condition.Add(m => m.sheet_no.Contains(query.Trim()));
                        }
                        // Only rows with approve_flag "1" and an order_status of "0", "1", "3" or
                        // null pass. Any other status value, such as "2", is excluded.
                        condition.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                        var sheets = this.Repository.Query<t_ms_sheet_master, string>(condition, m => m.sheet_no, false, pageIndex, pageSize, out total);
                        sheetNos = this.Convert2SheetNoDTO(sheets);
                        return sheetNos;
                    }
                case "PI":
                    {
                        var condition = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, bool>>>();
                        condition.Add(m => m.trans_no == sheetType);
                        if (!string.IsNullOrWhiteSpace(query))
                        {
                            condition.Add(m => m.sheet_no.Contains(query.Trim()));
                        }
                        condition.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                        var sheets = this.Repository.Query<t_pm_sheet_master, string>(condition, m => m.sheet_no, false, pageIndex, pageSize, out total);
                        sheetNos = this.Convert2SheetNoDTO(sheets);
                        return sheetNos;
                    }
            }
            total = 0;
            return sheetNos;
        }
        #endregion

        #region 打印
        /// <summary>
        /// Fills printDto.content with a two-column HTML table made of header fields, a nested item
        /// table, a quantity total, the memo and two signature rows.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, MIMasterDTO master, List<MIDetailDTO> details)
        {
            var printSb = new StringBuilder();

            printSb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            printSb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            printSb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // Master text fields are HTML-encoded before insertion, and work_date prints as empty
            // when it is null.
            printSb.Append("<tr><td  colspan=\"2\">No:" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            printSb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : System.Net.WebUtility.HtmlEncode(master.work_date.ToString())) + "</td></tr>");
            printSb.Append("<tr><td  colspan=\"2\">审核人：" + System.Net.WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            printSb.Append("<tr><td  colspan=\"2\">制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");

            printSb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            printSb.Append("<tr><td  colspan=\"2\">");
            printSb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            printSb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            var total = new decimal(0);
            // Each detail takes two rows: the item number followed by a slash, then the name and
            // quantity.
            foreach (var d in details)
            {
                printSb.Append("<tr><td colspan=\"2\">" + System.Net.WebUtility.HtmlEncode(d.item_no.Trim()) + "/</td></tr>");
                printSb.Append("<tr><td>" + System.Net.WebUtility.HtmlEncode(d.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(d.real_qty), 2).ToString().Trim() + "</td></tr>");
                // Each quantity is rounded to two places before it is both printed and summed, so
                // the total equals the sum of the printed figures. For example, 1.236 and 2.236
                // print as 1.24 and 2.24 and total 3.48, whereas rounding the raw sum 3.472 would
                // give 3.47. A null quantity converts to 0.
                total = total + Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }
            printSb.Append("</table>");
            printSb.Append("</td></tr>");
            printSb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            printSb.Append("<tr><td>合计:</td><td align=\"right\">" + total.ToString() + "&nbsp;</td></tr>");
            printSb.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            printSb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            printSb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            printSb.Append("</table>");
            // The result is delivered only through printDto, since the method returns nothing.
            printDto.content = printSb.ToString();
        }
        #endregion
    }
}
