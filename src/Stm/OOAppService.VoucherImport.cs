/*
 * Adds three operations for outbound sheets to the partial OOAppService: pulling the detail lines
 * of a gift-in (AP) or purchase (PI) voucher, listing voucher numbers that can be picked, and
 * building the HTML receipt for POS printing. The two query methods share one pattern: sheetType
 * picks the entity table, a list of predicate expressions is built, and Repository.Query applies
 * the filters, sort key and paging and reports the match count through total. The rows are then
 * converted to DTOs. An unrecognised sheetType gives an empty list and total 0. The print method
 * returns nothing and writes its HTML into printDto.content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;


namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class OOAppService

    {
        #region 出库单处理

        /// <summary>
        /// 引入采购单和赠入单
        /// </summary>
        /// <param name="voucherNo">采购单和赠入单编号</param>
        /// <param name="sheetType">PI:采购单，AP:赠入单</param>
        /// <param name="pageIndex">当前页索引</param>
        /// <param name="pageSize">每页显示记录数</param>
        /// <param name="total">返回记录数</param>
        /// <returns>明细列表</returns>
        public List<OODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            // Arguments are checked before any query runs. Null pageIndex and pageSize pass
            // through to Query unchanged. pageIndex 0 is allowed, but pageSize 0 is rejected.
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType))
                throw new ArgumentNullException("sheetType");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var details = new List<OODetailDTO>();
            // Matching is exact and case-sensitive, so "ap" falls to default. That gives an empty
            // list and total 0 rather than an exception.
            switch (sheetType)
            {
                case "AP":
                    // Gift-in lines come from t_im_sheet_detail, matched on the whole sheet
                    // number.
                    var whereClause4Ap = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                    whereClause4Ap.Add(d => d.sheet_no == voucherNo);
                    // Rows are ordered by row_id and paged by Query, which also sets total before
                    // conversion.
                    var dbDetails = this.Repository.Query(whereClause4Ap, d => d.row_id, true, pageIndex, pageSize, out total);
                    var apDetails = this.ConvertVoucher2DetailDTO(dbDetails);
                    // A null or empty conversion leaves details empty, while total still holds the
                    // count that Query reported.
                    if (apDetails != null && apDetails.Count > 0)
                        details.AddRange(apDetails);
                    break;
                case "PI":
                    // Purchase lines come from t_pm_sheet_detail, using the same filter, ordering
                    // and paging as the AP branch.
                    var whereClause4Pi = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                    whereClause4Pi.Add(d => d.sheet_no == voucherNo);
                    var dbPiDetails = this.Repository.Query(whereClause4Pi, d => d.row_id, true, pageIndex, pageSize, out total);
                    var piDetails = ConvertVoucher2DetailDTO(dbPiDetails);
                    if (piDetails != null && piDetails.Count > 0)
                        details.AddRange(piDetails);
                    break;
                default: total = 0; break;
            }
            return details;
        }

        #endregion

        #region 占用单号处理

        /// <summary>
        /// 查询单号
        /// </summary>
        /// <param name="sheetType">单据类型</param>
        /// <param name="tradeType">业务类型</param>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">当前页索引</param>
        /// <param name="pageSize">每页显示记录数</param>
        /// <param name="total">返回记录数</param>
        /// <returns>单号的字符串表示形式</returns>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            // Stays empty, with total 0, for any sheetType other than "AP" or "PI".
            var sheetNos = new List<object>();
            switch (sheetType)
            {
                case "AP":
                    var whereClause = new List<Expression<Func<t_im_sheet_master, bool>>>();
                    // trans_no is compared with sheetType itself, so only master rows whose
                    // trans_no is "AP" are returned here.
                    whereClause.Add(m => m.trans_no == sheetType);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        // A null or whitespace-only query adds no filter. Otherwise the trimmed
                        // text is matched as a substring of sheet_no, so "0012" finds any number
                        // containing it.
                        whereClause.Add(m => m.sheet_no.Contains(query.Trim()));//赋值条件不为空，就把查询加入whereClause
                    }
                    // Only approved sheets (approve_flag "1") are offered, and only when
                    // order_status is "0", "1", "3" or null. Any other status, for example "2", is
                    // excluded.
                    whereClause.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));


                    // Results are ordered by sheet_no, with the false flag passed to Query, and
                    // paged. total is the filtered count.
                    var mostSheetMasters = this.Repository.Query(whereClause, m => m.sheet_no, false, pageIndex, pageSize, out total);
                    sheetNos = Convert2SheetNoDTO(mostSheetMasters);
                    break;
                case "PI":
                    var whereClause2 = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                    // Same rule for purchase masters: trans_no must equal "PI".
                    whereClause2.Add(m => m.trans_no == sheetType);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        whereClause2.Add(m => m.sheet_no.Contains(query.Trim()));//赋值条件不为空，就把查询加入whereClause
                    }
                    // Same approval and order-status filter as the AP branch.
                    whereClause2.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));


                    var dbPiMaster = this.Repository.Query(whereClause2, m => m.sheet_no, false, pageIndex, pageSize, out total);

                    sheetNos = Convert2SheetNoDTO(dbPiMaster);
                    break;
                default: total = 0; break;
            }
            return sheetNos;
        }


        #endregion

        #region 处理打印

        /// <summary>
        /// 创建pos打印的内容
        /// </summary>
        /// <param name="printDto">参数</param>
        /// <param name="master">打印的主数据</param>
        /// <param name="details">打印的明细数据</param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, OOMasterDTO master, List<OODetailDTO> details)
        {

            // The receipt is one two-column table. Header rows span both columns, and the detail
            // lines sit in a nested table.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            //建立表格参数
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + WebUtility.HtmlEncode(Convert.ToString(printDto.tbWidth)) + ";font-size:" + WebUtility.HtmlEncode(Convert.ToString(printDto.fontSize)) + ";\" cellpadding=\"0\" cellspacing=\"0\">");

            //第一行：维护标题
            sb.Append("<tr style=\"height:" + WebUtility.HtmlEncode(Convert.ToString(printDto.titleHeight)) + ";\"><td align=\"center\"  colspan=\"2\">" + WebUtility.HtmlEncode(Convert.ToString(printDto.title)) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no and branch_name call Trim directly, so they must not be null. The fields
            // passed through Convert.ToString accept null.
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\">调出:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // A null work_date prints an empty value instead of a date.
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date==null ? "" : WebUtility.HtmlEncode(master.work_date.ToString()))  + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(Convert.ToString(master.confirm_manName)) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(Convert.ToString(master.oper_name)) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");

            //添加订货明细表格
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + WebUtility.HtmlEncode(Convert.ToString(printDto.fontSize)) + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");

            decimal total = 0;
            // Each detail line adds two rows: item_no followed by a slash, then item_name with its
            // quantity rounded to two decimals. item_no and item_name must not be null because
            // Trim is called on them.
            foreach (var d in details)
            {
                //添加明细项
                sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(d.item_no.Trim()) + "/</td></tr>");

                sb.Append("<tr><td>" + WebUtility.HtmlEncode(d.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(d.real_qty), 2).ToString().Trim() + "</td></tr>");
                // The total adds up the rounded quantities, the same values that were printed. For
                // example, 1.234 and 2.345 print as 1.23 and 2.34 (decimal Math.Round rounds half
                // to even), so the total is 3.57.
                total = total+Math.Round(Convert.ToDecimal(d.real_qty), 2);

            }


            // Closes the nested detail table and then its containing cell, in the reverse order of
            // opening.
            sb.Append("</table>");
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The total is a decimal, so it is written without HTML encoding. &nbsp; keeps a space
            // at the right edge.
            sb.Append("<tr><td>合计:</td><td align=\"right\">"+total.ToString()+"&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(Convert.ToString(master.memo)) + "</td></tr>");

            // Two fixed 50px rows leave room for the pickup and receiver signatures.
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sb.Append("</table>");

            //给打印的内容赋值
            printDto.content = sb.ToString();

        }

        #endregion
    }
}
