/*
 * Looks up voucher detail lines and approved sheet numbers for the two supported sheet types, "AP"
 * and "PI", and renders a voucher as an HTML receipt for POS printing. The two query methods
 * follow the same pattern: they build a list of filter expressions on the table that matches the
 * sheet type, hand it to Repository.Query together with a sort key and paging values, and convert
 * the resulting IQueryable into DTOs. Any other sheet type produces an empty list with total set
 * to 0. CreatePosPrintContent does not return the HTML; it stores it in printDto.content.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MCAppService
    {
        #region 导入单据
        /// <summary>
        /// Returns one page of detail rows for the voucher. The paging arguments are validated
        /// here, before the repository sees them; a null pageIndex or pageSize passes the check.
        /// </summary>
        public List<MCDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            // string.IsNullOrEmpty makes an empty voucherNo throw ArgumentNullException as well,
            // not only a null one.
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }
            if (pageIndex != null && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(ESHOP5.Common.Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize != null && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(ESHOP5.Common.Message.ArgOutOfRange, ">0"));
            }
            List<MCDetailDTO> list = new List<MCDetailDTO>();
            // The match is case-sensitive, so "ap" falls through to the empty result below.
            switch (sheetType)
            {
                case "AP":
                    {
                        List<Expression<Func<t_ms_sheet_detail, bool>>> conditions = new List<Expression<Func<t_ms_sheet_detail, bool>>>();
                        conditions.Add(d => d.sheet_no == voucherNo);
                        // Rows are ordered by row_id; the repository fills total through the out
                        // parameter.
                        IQueryable<t_ms_sheet_detail> queryableResult = this.Repository.Query<t_ms_sheet_detail, decimal?>(conditions, d => d.row_id, true, pageIndex, pageSize, out total);
                        var dtos = this.ConvertVoucher2DetailDTO(queryableResult);
                        // The converter's result is checked for null, so an empty page or a null
                        // conversion leaves list empty rather than failing.
                        if (dtos != null && dtos.Count > 0)
                        {
                            list.AddRange(dtos);
                        }
                    }
                    return list;
                case "PI":
                    {

                        List<Expression<Func<t_pm_sheet_detail, bool>>> conditions = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        conditions.Add(d => d.sheet_no == voucherNo);
                        IQueryable<t_pm_sheet_detail> queryableResult = this.Repository.Query<t_pm_sheet_detail, decimal?>(conditions, d => d.row_id, true, pageIndex, pageSize, out total);
                        var dtos = ConvertVoucher2DetailDTO(queryableResult);
                        if (dtos != null && dtos.Count > 0)
                        {
                            list.AddRange(dtos);
                        }
                    }
                    return list;
            }
            // The out parameter must be assigned on every path, so an unrecognised sheet type
            // reports 0 rows.
            total = 0;
            return list;
        }
        #endregion


        #region 获取单号
        /// <summary>
        /// 获取单号
        /// </summary>
        /// <param name="sheetType">业管代码</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页行数</param>
        /// <returns></returns>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            // Uses the same AP/PI split as the detail import, but reads master tables and orders
            // by sheet_no with the flag set to false, the opposite of the true used for detail
            // rows.
            var result = new List<object>();
            switch (sheetType)
            {
                case "AP":
                    {
                        List<Expression<Func<t_ms_sheet_master, bool>>> conditions = new List<Expression<Func<t_ms_sheet_master, bool>>>();
                        // The sheet's trans_no has to equal the sheet type code itself, e.g. "AP".
                        conditions.Add(m => m.trans_no == sheetType);
                        if (!string.IsNullOrWhiteSpace(query))
                        {
                            // query is trimmed inside the expression, so " 001 " matches sheet
                            // numbers that contain "001". A blank or whitespace-only query adds no
                            // filter.
                            conditions.Add(m => m.sheet_no.Contains(query.Trim()));
                        }
                        // A master qualifies only when approve_flag is "1" and order_status is
                        // "0", "1", "3" or null; any other status value excludes it.
                        conditions.Add(m => (m.approve_flag == "1") && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));//已审核
                        IQueryable<t_ms_sheet_master> queryableResult = this.Repository.Query<t_ms_sheet_master, string>(conditions, m => m.sheet_no, false, pageIndex, pageSize, out total);
                        result = Convert2SheetNoDTO(queryableResult);
                        return result;
                    }
                case "PI":
                    {
                        List<Expression<Func<t_pm_sheet_master, bool>>> conditions = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                        conditions.Add(m => m.trans_no == sheetType);
                        if (!string.IsNullOrWhiteSpace(query))
                        {
                            conditions.Add(m => m.sheet_no.Contains(query.Trim()));
                        }
                        conditions.Add(m => (m.approve_flag == "1") && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));//已审核
                        IQueryable<EVMETOR.ESHOP5.Entity.t_pm_sheet_master> queryableResult = this.Repository.Query<EVMETOR.ESHOP5.Entity.t_pm_sheet_master, string>(conditions, m => m.sheet_no, false, pageIndex, pageSize, out total);
                        result = Convert2SheetNoDTO(queryableResult);
                        return result;
                    }
            }
            total = 0;
            return result;
        }

        #endregion
        #region POS打印
        /// <summary>
        /// Builds a two-column HTML table sized by printDto's width, font size and title height.
        /// The detail lines sit in a nested table inside one full-width cell. master.sheet_no and
        /// each detail's item_no and item_name must be non-null, because Trim is called on them.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, MCMasterDTO master, List<MCDetailDTO> details)
        {
            var contentBuffer = new StringBuilder();
            contentBuffer.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            contentBuffer.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            contentBuffer.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            contentBuffer.Append("<tr><td  colspan=\"2\">No:" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            // A null work_date prints an empty value instead of throwing.
            contentBuffer.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            contentBuffer.Append("<tr><td  colspan=\"2\">审核人：" + System.Net.WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            contentBuffer.Append("<tr><td  colspan=\"2\">制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            contentBuffer.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            contentBuffer.Append("<tr><td  colspan=\"2\">");

            contentBuffer.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            contentBuffer.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            // The footer total adds up each quantity after it is rounded to 2 places, so it always
            // matches the printed figures. For example, quantities 1.004 and 2.004 print as 1.00
            // and 2.00 and give a total of 3.00, not 3.008 rounded.
            decimal total = 0;
            foreach (var detail in details)
            {
                // Each item takes two rows: the item number followed by "/" across both columns,
                // then the name with its rounded quantity right-aligned.
                contentBuffer.Append("<tr><td colspan=\"2\">" + System.Net.WebUtility.HtmlEncode(detail.item_no.Trim()) + "/</td></tr>");
                contentBuffer.Append("<tr><td>" + System.Net.WebUtility.HtmlEncode(detail.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim() + "</td></tr>");
                total += Math.Round(Convert.ToDecimal(detail.real_qty), 2);
            }
            contentBuffer.Append("</table>");
            contentBuffer.Append("</td></tr>");
            contentBuffer.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The total is printed without further rounding, so it shows as many decimals as the
            // largest rounded addend.
            contentBuffer.Append("<tr><td>合计:</td><td align=\"right\">" + total.ToString() + "&nbsp;</td></tr>");
            contentBuffer.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            // The two fixed 50px rows leave room for handwritten signatures.
            contentBuffer.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            contentBuffer.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            contentBuffer.Append("</table>");
            // The result only takes effect through printDto.content; callers read the HTML from
            // there.
            printDto.content = contentBuffer.ToString();
        }
        #endregion
    }
}
