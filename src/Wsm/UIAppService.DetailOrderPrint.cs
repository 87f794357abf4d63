/*
 * Adds sort-key handling and a narrow receipt-style HTML print layout to the partial UIAppService
 * for RI sheets. Two overrides turn a sort key into a selector: one builds an expression over
 * t_wm_sheet_detail entities, the other a delegate over RIDetailDTO objects, and both fall back to
 * the base selector for keys they do not list. CreatePosPrintContent writes the master header
 * lines, asks renderPosPrintQty to fill a nested item table while it adds up quantities into a
 * total passed by ref, then appends that total and the memo and stores the HTML in
 * printDto.content. renderPosPrintAmt renders a price and amount block under the same contract.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using DTO = EVMETOR.ESHOP5.Application.Wsm.RIMasterDTO;
using DTODetail = EVMETOR.ESHOP5.Application.Wsm.RIDetailDTO;
using DTOOrder = EVMETOR.ESHOP5.Application.Wsm.RIOrderDTO;
using DTOItem = EVMETOR.ESHOP5.Application.Wsm.RIItemDTO;
using Entity = EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UIAppService
    {
        /// <summary>
        /// Keys are matched exactly and case-sensitively, so "Tax" falls through to the base
        /// result. Each case wraps the column in a one-member anonymous type, which gives an
        /// object-typed selector without a conversion node in the expression tree.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<Entity.t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base selector is built for every key, even matched ones, because it is the value
            // returned when no case in the switch matches.
            System.Linq.Expressions.Expression<Func<Entity.t_wm_sheet_detail, object>> orderBy =base.CreateDetailOrderByExpression(order);

            switch (order)
            {
                case "orgi_price": orderBy = (e => new { e.orgi_price }); break;
                case "valid_price": orderBy = (e => new { e.valid_price }); break;
                case "order_qty": orderBy = (e => new { e.order_qty }); break;
                case "large_qty": orderBy = (e => new { e.large_qty }); break;
                case "tax": orderBy = (e => new { e.tax }); break;
                case "cost_price": orderBy = (e => new { e.cost_price }); break;
                case "send_qty": orderBy = (e => new { e.send_qty }); break;
                case "sale_price": orderBy = (e => new { e.sale_price }); break;
                case "num1": orderBy = (e => new { e.num1 }); break;
                case "come_num": orderBy = (e => new {  e.come_num }); break;
                case "produce_date": orderBy = (e => new { e.produce_date }); break;
                case "valid_date": orderBy = (e => new { e.valid_date }); break;
            }
            return orderBy;
        }

        /// <summary>
        /// Works like the entity version but for in-memory sorting of DTOs. Value-type members are
        /// boxed to object, and a null nullable member gives a null key.
        /// </summary>
        protected override Func<RIDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            Func<RIDetailDTO, object> orderBy =base.CreateDetailDTOOrderBy(order);

            switch (order)
            {
                case "sale_price": orderBy = e => e.sale_price; break;
                case "valid_price": orderBy = e => e.valid_price; break;
                case "sale_amt": orderBy = e => e.sale_amt; break;
                case "send_qty": orderBy = e => e.send_qty; break;
                case "send_amt": orderBy = e => e.send_amt; break;
                case "stock_type": orderBy = e => e.stock_type; break;
                case "item_barcode": orderBy = e => e.item_barcode; break;
                case "num1": orderBy = e => e.num1; break;
                case "total_qty": orderBy = e => e.total_qty; break;
                case "orgi_price": orderBy = e => e.orgi_price; break;
                case "orgi_amt": orderBy = e => e.orgi_amt; break;
                case "item_clsno": orderBy = e => e.item_clsno; break;
                case "item_clsname": orderBy = e => e.item_clsname; break;
                case "item_brand": orderBy = e => e.item_brand; break;
                case "item_brandname": orderBy = e => e.item_brandname; break;
                case "main_supcust": orderBy = e => e.main_supcust; break;
                case "product_area": orderBy = e => e.product_area; break;
                case "produce_date": orderBy = e => e.produce_date; break;
                case "valid_date": orderBy = e => e.valid_date; break;
                case "base_price": orderBy = e => e.base_price; break;
                case "valid_days": orderBy = e => e.valid_days; break;
                case "place_no": orderBy = e => e.place_no; break;
                case "place_name": orderBy = e => e.place_name; break;
                case "package_ratio": orderBy = e => e.package_ratio; break;
            }
            return orderBy;
        }

        /// <summary>
        /// Replaces whatever printDto.content held before. The table width, font size, title height
        /// and title go into the markup unencoded, while master text fields are HTML-encoded.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto,RIMasterDTO master, List<RIDetailDTO> details)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no, voucher_no, cust_name and branch_name are trimmed before encoding, so a
            // null in any of them throws a NullReferenceException. The later fields
            // confirm_manName, oper_name and memo are not trimmed, and a null there prints as
            // empty text.
            sb.Append("<tr><td  colspan=\"2\">" + "No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">" + "原单号:" + WebUtility.HtmlEncode(master.voucher_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">" + "客户:" + WebUtility.HtmlEncode(master.cust_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">" + "发货仓库:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // work_date is formatted with the current culture's default date-time format, and a
            // null date prints nothing.
            sb.Append("<tr><td  colspan=\"2\">" + "审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">" + "审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">" + "制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            decimal total = 0;
            decimal amtTotal = 0;
            // The total starts at zero and comes back as the sum of the rounded real quantities,
            // so the figure printed below matches the per-line numbers.
            this.renderPosPrintQty(printDto, master, details, sb, ref total);//只打印数量

            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // Decimal ToString keeps the scale, so lines of 1.5 and 2 print as 3.5, and 1.50 plus
            // 2 prints as 3.50.
            sb.Append("<tr><td  >数量合计:</td><td align=\"right\">" + total.ToString() + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// Writes a nested two-column table into the open outer cell. Each detail produces an item
        /// number and name row, then a right-aligned quantity row. A null real_qty or send_qty
        /// counts as 0.
        /// </summary>
        private void renderPosPrintQty(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details, StringBuilder sb, ref decimal total)
        {
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal realQty;
            decimal salePrice;
            decimal amt;
            decimal sendQty;
            foreach (RIDetailDTO detailDto in details)
            {
                realQty = detailDto.real_qty ?? 0;
                salePrice = detailDto.valid_price ?? 0;
                amt = detailDto.sub_amt ?? 0;
                sendQty = detailDto.send_qty ?? 0;

                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"left\">{0}/{1}</td></tr>", WebUtility.HtmlEncode(detailDto.item_no.Trim()), WebUtility.HtmlEncode(detailDto.item_name.Trim()));
                // Math.Round to two places uses banker's rounding, so 2.345 prints as 2.34 and
                // 2.355 as 2.36. It does not pad, so 3 stays 3.
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"right\">{0}", System.Math.Round(System.Convert.ToDecimal(realQty), 2).ToString().Trim());
                // The gift quantity is shown in brackets only when it is positive. Zero or
                // negative send_qty leaves only the real quantity.
                if (sendQty > 0) 
                {
                    sb.AppendFormat("(赠:{0})", System.Math.Round(System.Convert.ToDecimal(sendQty), 2).ToString().Trim());
                }
        
                sb.Append("</td></tr>");
                // The rounded value is added, not the raw one. For example, 1.005 and 2.015 become
                // 1.00 and 2.02, so the total is 3.02.
                total = total + System.Math.Round(System.Convert.ToDecimal(realQty), 2);
            }
            sb.Append("</table>");
        }
        /// <summary>
        /// Three-column variant: the item row spans all three columns, then the unit price takes
        /// the first two and the amount takes the last. A null valid_price or sub_amt prints as 0,
        /// and total collects the rounded amounts.
        /// </summary>
        private void renderPosPrintAmt(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details, StringBuilder sb, ref decimal total)
        {
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td style=\"width:15%\" align=\"right\">单价</td><td style=\"width:50%\" align=\"right\">金额</td></tr>");
            decimal salePrice;
            decimal amt;
            foreach (RIDetailDTO detailDto in details)
            {
                salePrice = detailDto.valid_price ?? 0;
                amt = detailDto.sub_amt ?? 0;
                sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">{0}/{1}</td></tr>", WebUtility.HtmlEncode(detailDto.item_no.Trim()), WebUtility.HtmlEncode(detailDto.item_name.Trim()));
                // This call opens the row and the next call closes it, so the two must stay
                // together and in this order.
                sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>", System.Math.Round(System.Convert.ToDecimal(salePrice), 2).ToString().Trim());
                sb.AppendFormat("                  <td align=\"right\">{0}</td></tr>", System.Math.Round(System.Convert.ToDecimal(amt), 2).ToString().Trim());
                total = total + System.Math.Round(System.Convert.ToDecimal(amt), 2);
            }
            sb.Append("</table>");
        }
    }
  
}
