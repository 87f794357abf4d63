/*
 * Reads purchase vouchers so their lines can be imported, and builds a thermal-receipt layout for
 * a TG sheet. Exactly two sheet types are handled, "AP" and "PI", and each one maps to its own
 * pair of master and detail tables. ImportVoucherOrderDetails pages through the detail rows of one
 * voucher. QuerySheetNoList pages through the approved voucher headers that are still open. Both
 * go through Repository.Query with a list of filter expressions, a sort key, a sort flag and
 * optional paging, and the total row count comes back through the out parameter.
 * CreatePosPrintContent does not touch the repository and instead writes an HTML table into
 * printDto.content.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class TGAppService
    {
        /// <summary>
        /// 根据单据号和单据类型导入明细单
        /// </summary>
        /// <param name="voucherNo">单据号</param>
        /// <param name="sheetType">单据类型</param>
        /// <returns></returns>
        public List<TGDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            // A pageIndex of 0 is accepted but a pageSize of 0 is rejected, and null paging values
            // pass straight through to the repository.
            if (string.IsNullOrEmpty(voucherNo)) throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType)) throw new ArgumentNullException("sheetType");
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var details = new List<TGDetailDTO>();

            // The match is exact and case-sensitive, so a value such as "ap" falls to the default
            // branch.
            switch (sheetType)
            {
                case "AP": //进货单
                    {
                        var exps = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        exps.Add(d => d.sheet_no == voucherNo);
                        // Filters on sheet_no only and sorts by row_id, so one page holds a
                        // contiguous run of the voucher's lines and total counts every line of
                        // that voucher.
                        var vouchers = Repository.Query<t_im_sheet_detail, decimal?>(exps, d => d.row_id, true, pageIndex, pageSize, out total);
                        var dto = ConvertVoucher2DetailDTO(vouchers);
                        // Only a non-empty conversion result is appended, so details stays an
                        // empty list when nothing matches.
                        if (dto != null && dto.Count > 0)
                        {
                            details.AddRange(dto);
                        }
                    }
                    break;
                case "PI": //采购进货单
                    {
                        var exps = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        exps.Add(d => d.sheet_no == voucherNo);
                        var pmVouchers = Repository.Query<t_pm_sheet_detail, decimal?>(exps, d => d.row_id, true, pageIndex, pageSize, out total);
                        var pmDto = ConvertVoucher2DetailDTO(pmVouchers);
                        if (pmDto != null && pmDto.Count > 0)
                        {
                            details.AddRange(pmDto);
                        }
                    }
                    break;
                default:
                    {
                        // An out parameter must be assigned on every path, so an unknown sheet
                        // type reports zero rows along with the empty list.
                        total = 0;
                    }
                    break;
            }
            return details;
        }

        /// <summary>
        /// 查询导单单据列表
        /// </summary>
        /// <param name="sheetType">导单类型</param>
        /// <param name="query">查询条件</param>
        /// <returns></returns>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            var sheetNoLst = new List<object>();
            // sheetType both selects the table and becomes the trans_no filter value, so only
            // headers whose transaction code equals the requested type are listed.
            switch (sheetType)
            {
                case "AP"://进货单 
                    {
                        // Each condition is added to the list as a separate expression, and the
                        // optional sheet-number search is trimmed before its substring match.
                        var exps = new List<Expression<Func<t_im_sheet_master, bool>>>();
                        //单号类型
                        exps.Add(m => m.trans_no == sheetType);
                        //查询条件
                        if (!string.IsNullOrWhiteSpace(query))
                            exps.Add(m => m.sheet_no.Contains(query.Trim()));

                        //单据状态
                        exps.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                        // Sorted by sheet_no with the flag set to false, which differs from the
                        // detail query's true; total is the count of all matching headers, not the
                        // size of this page.
                        var vouchers = Repository.Query<t_im_sheet_master, string>(exps, m => m.sheet_no, false, pageIndex, pageSize, out total);
                        sheetNoLst = Convert2SheetNoDTO(vouchers);
                    }
                    break;
                case "PI"://采购进货单
                    {
                        // Same shape as the "AP" branch, except the status filter below admits
                        // order_status "0", "1" or null but not "3".
                        var exps = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                        //单号类型
                        exps.Add(m => m.trans_no == sheetType);
                        //查询条件
                        if (!string.IsNullOrWhiteSpace(query))
                            exps.Add(m => m.sheet_no.Contains(query.Trim()));

                        //单据状态
                        exps.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == null));

                        var vouchers = Repository.Query<t_pm_sheet_master, string>(exps, m => m.sheet_no, false, pageIndex, pageSize, out total);
                        sheetNoLst = Convert2SheetNoDTO(vouchers);
                    }
                    break;
                default:
                    {
                        // Assigned for the same out-parameter reason as in the detail import, and
                        // the returned list stays empty.
                        total = 0;
                    }
                    break;
            }
            return sheetNoLst;
        }
        /// <summary>
        /// 创建热敏打印内容
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, TGMasterDTO master, List<TGDetailDTO> details)
        {
            StringBuilder posBuilder = new StringBuilder();

            // The outer table takes its width and font size from printDto, and the nested item
            // table below reuses the same font size.
            posBuilder.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:"+printDto.tbWidth+";font-size:"+printDto.fontSize+";\" cellpadding=\"0\" cellspacing=\"0\">");

            posBuilder.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");

            posBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            posBuilder.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");

            posBuilder.Append("<tr><td  colspan=\"2\">调出:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");

            // A null work_date prints as blank; otherwise the value is formatted with DateTime's
            // default culture-dependent ToString.
            posBuilder.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date==null?"":master.work_date.ToString()) + "</td></tr>");

            posBuilder.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");

            posBuilder.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");


            posBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            posBuilder.Append("<tr><td  colspan=\"2\">");
            // The item table sits inside a single two-column cell of the outer table and is closed
            // again after the loop.
            posBuilder.Append("<table border=\"0\"  style=\"width:97%;font-size:"+printDto.fontSize+";\" cellpadding=\"0\" cellspacing=\"0\">");

            posBuilder.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");

            // This sums the already-rounded quantities, so the footer matches the printed rows.
            // For example, 1.234 and 2.345 print as 1.23 and 2.34 (Math.Round rounds a midpoint to
            // even) and the total is 3.57.
            decimal total = 0;
            foreach (var detail in details)
            {

                // Each item takes two rows: the item number with a trailing slash across both
                // columns, then the name with its quantity right-aligned.
                posBuilder.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(detail.item_no.Trim()) + "/</td></tr>");

                posBuilder.Append("<tr><td>" + WebUtility.HtmlEncode(detail.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim() + "</td></tr>");

                total += Math.Round(Convert.ToDecimal(detail.real_qty), 2);
            }
            // These two appends close the nested table and its enclosing cell, and they must come
            // before the outer rows that follow.
            posBuilder.Append("</table>");
            posBuilder.Append("</td></tr>");
            posBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            // The non-breaking space after the total keeps the figure off the right edge of the
            // cell.
            posBuilder.Append("<tr><td>合计:</td><td align=\"right\">" + total.ToString() + "&nbsp;</td></tr>");
            posBuilder.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            posBuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            posBuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            posBuilder.Append("</table>");
            // The method returns nothing; the finished HTML reaches the caller only through
            // printDto.content.
            printDto.content = posBuilder.ToString();
        }
    }
}
