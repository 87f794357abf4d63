/*
 * Serves voucher data for two sheet-type codes, "AP" and "PI". It pages the detail rows of one
 * voucher, lists master sheet numbers by approval and order status, and builds an HTML receipt for
 * POS printing. The two query methods map the code to a pair of entity tables: t_ms_* for "AP" and
 * t_pm_* for "PI". They pass filter expressions and paging to Repository.Query, which reports the
 * total through an out parameter. Any other code yields an empty list and a total of 0. The print
 * method writes its markup into printDto.content instead of returning it.
 */
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.Design;
using EVMETOR.ESHOP5.Common;
using System.Text;
using System.Net;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    using Common = EVMETOR.ESHOP5.Common;
    public partial class MKAppService

    {
        #region 获取选择数据

        /// <summary>
        /// 根据货单号，获取货单明细
        /// </summary>
        /// <param name="voucherNo">单据号</param>
        /// <param name="sheetType">单据类型</param>
        /// <param name="pageIndex">页编号</param>
        /// <param name="pageSize">页面Size</param>
        /// <param name="total">返回的总数据数</param>
        /// <returns></returns>
        public List<MKDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType,
            int? pageIndex, int? pageSize, out int total)
        {
            //单据号不能空
            if (string.IsNullOrEmpty(voucherNo)) throw new ArgumentNullException("voucherNo");
            //单据类型不能为空，控制调用 加载Lookup的类型SHEET_TYPE
            if (string.IsNullOrEmpty(sheetType)) throw new ArgumentNullException("sheetType");

            // A null pageIndex or pageSize passes these checks. Zero is a valid pageIndex, but
            // pageSize must be at least 1.
            if (pageIndex.HasValue && pageIndex.Value < 0 /* 从0开始 */)
                throw new ArgumentOutOfRangeException("pageIndex", String.Format(Common.Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0/* 大于0 */)
                throw new ArgumentOutOfRangeException("pageSize", String.Format(Common.Message.ArgOutOfRange, ">0"));

            // Every path returns this list, so callers get an empty list rather than null when
            // nothing converts.
            var results = new List<MKDetailDTO>();

            switch (sheetType)
            {
                case "AP":
                    // Rows must match voucherNo exactly and are ordered by row_id. Both branches
                    // pass the flag true here, while QuerySheetNoList passes false.
                    Expression<Func<Entity.t_ms_sheet_detail, bool>> where = d => d.sheet_no == voucherNo;

                    var voucherDetails = this.Repository.Query<Entity.t_ms_sheet_detail, decimal?>(
                        new List<Expression<Func<Entity.t_ms_sheet_detail, bool>>> {where}, d => d.row_id,
                        true, pageIndex, pageSize, out total);

                    // If the conversion returns null or an empty list, results stays empty. In
                    // that case total still holds the count that Repository.Query reported.
                    var apDetailDTOs = ConvertVoucher2DetailDTO(voucherDetails);

                    if (apDetailDTOs != null && apDetailDTOs.Count > 0)
                        results.AddRange(apDetailDTOs);

                    return results;

                case "PI":
                    Expression<Func<Entity.t_pm_sheet_detail, bool>> where2 = d => d.sheet_no == voucherNo;

                    var voucherDetails2 = this.Repository.Query<Entity.t_pm_sheet_detail, decimal?>(
                        new List<Expression<Func<Entity.t_pm_sheet_detail, bool>>> {where2}, d => d.row_id,
                        true, pageIndex, pageSize, out total);

                    var pmDetailDTOs = ConvertVoucher2DetailDTO(voucherDetails2);

                    if (pmDetailDTOs != null && pmDetailDTOs.Count > 0)
                        results.AddRange(pmDetailDTOs);

                    return results;
            }

            // Unrecognised sheet types reach this point without querying, so the out parameter
            // must be assigned here before returning.
            total = 0;
            return results;
        }
        #endregion

        #region Movement

        public override List<dynamic> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex,
            int? pageSize, out int total)
        {
            // Declared dynamic so the value from Convert2SheetNoDTO is assigned without a
            // compile-time type check. The conversion to List<dynamic> happens at run time on
            // return.
            dynamic results = new List<dynamic>();
            switch (sheetType)
            {
                case "AP":

                    // The first filter compares trans_no with the sheetType code itself, so "AP"
                    // masters need trans_no "AP".
                    Expression<Func<Entity.t_ms_sheet_master, bool>> where = m => m.trans_no == sheetType;
                    var sheets = new List<Expression<Func<Entity.t_ms_sheet_master, bool>>>();
                    sheets.Add(where);
                    // A null, blank or whitespace-only query adds no sheet-number filter.
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        where = m => m.sheet_no.Contains(query.Trim());
                        // The variable is reassigned, but the lambda already added to the list
                        // stays there. query is captured and trimmed when the filter is evaluated,
                        // so " 123 " matches any sheet_no containing "123".
                        sheets.Add(where);
                    }

                    where = m => m.approve_flag == "1" && (m.order_status == "0"
                         || m.order_status == "1"
                         || m.order_status == "3"
                         || m.order_status == null
                        );
                    // Only masters with approve_flag "1" and an order_status of "0", "1", "3" or
                    // null are kept.
                    sheets.Add(where);

                    // Results are ordered by sheet_no, and the page's total comes back through the
                    // out parameter.
                    var queryableMaser = this.Repository.Query<Entity.t_ms_sheet_master, string>(sheets, m => m.sheet_no, false, pageIndex, pageSize, out total);
                    results = Convert2SheetNoDTO(queryableMaser);
                    return results;

                case "PI":
                    
                    // Mirrors the "AP" branch against the t_pm_sheet_master table.
                    Expression<Func<Entity.t_pm_sheet_master, bool>> where2 = m => m.trans_no == sheetType;
                    var sheets2 = new List<Expression<Func<Entity.t_pm_sheet_master, bool>>>();
                    sheets2.Add(where2);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        where2 = m => m.sheet_no.Contains(query.Trim());
                        sheets2.Add(where2);
                    }

                    // Unlike "AP", order_status "3" is not accepted here, only "0", "1" or null.
                    where2 = m => m.approve_flag == "1" && (m.order_status == "0"
                         || m.order_status == "1"
                         || m.order_status == null
                        );
                    sheets2.Add(where2);
                    var queryableMaser2 = this.Repository.Query<Entity.t_pm_sheet_master, string>(sheets2, m => m.sheet_no, false, pageIndex, pageSize, out total);
                    results = Convert2SheetNoDTO(queryableMaser2);
                    return results;
            }

            // Unrecognised sheet types return an empty list with total 0.
            total = 0;
            return results;
        }


        #endregion

        #region 小票打印

        /// <summary>
        /// 小票打印数据获取
        /// </summary>
        /// <param name="printDto">打印实体</param>
        /// <param name="master">单据主表数据</param>
        /// <param name="details">单据明细</param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, MKMasterDTO master, List<MKDetailDTO> details)
        {
            StringBuilder contentbuilder = new StringBuilder();

            // Width, font size and title from printDto are inserted as given. Text from master and
            // details below passes through WebUtility.HtmlEncode.
            contentbuilder.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");

            contentbuilder.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");

            contentbuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            // sheet_no must be non-null because Trim is called on it before encoding.
            contentbuilder.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");

            // A null work_date prints nothing. Otherwise the value is formatted with ToString
            // under the current culture.
            contentbuilder.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");

            contentbuilder.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");

            contentbuilder.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");

            contentbuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            contentbuilder.Append("<tr><td  colspan=\"2\">");
            // A nested two-column table holds the item rows, split 70/30 between name and
            // quantity.
            contentbuilder.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            contentbuilder.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal trealqty = 0;
            // details must be non-null. An empty list prints only the column header and a total of
            // 0.
            foreach (MKDetailDTO detail in details)
            {
                contentbuilder.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(detail.item_no.Trim()) + "/</td></tr>");
                // item_no and item_name must be non-null because both are trimmed. Each quantity
                // is converted to decimal and rounded to two places.
                contentbuilder.Append("<tr><td>" + WebUtility.HtmlEncode(detail.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim() + "</td></tr>");

                // The total adds the already rounded values. Math.Round rounds to even by default,
                // so 1.005 and 2.335 become 1.00 and 2.34, giving 3.34.
                trealqty = trealqty + Math.Round(Convert.ToDecimal(detail.real_qty), 2);
            }

            contentbuilder.Append("</table>");
            contentbuilder.Append("</td></tr>");

            contentbuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The total is printed with decimal ToString and followed by a non-breaking space.
            contentbuilder.Append("<tr><td>合计:</td><td align=\"right\">" + trealqty.ToString() + "&nbsp;</td></tr>");
            contentbuilder.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            // The 50px rows leave space for handwritten signatures.
            contentbuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            contentbuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            contentbuilder.Append("</table>");

            // The markup is handed back only through printDto.content, since the method returns
            // nothing.
            printDto.content = contentbuilder.ToString();
        }
        #endregion

    }
}
