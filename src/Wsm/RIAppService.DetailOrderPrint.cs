/*
 * Maps client sort keys to orderings for sheet detail rows and builds the HTML for a POS receipt
 * of one sheet. One override supplies a query expression over the t_wm_sheet_detail entity, and
 * the other supplies an in-memory selector over RIDetailDTO; both fall back to the base class
 * result for keys they do not list. CreatePosPrintContent writes header rows from the master DTO
 * and has renderPosPrintQty write one block per detail into the same StringBuilder. Line totals
 * come back through a ref decimal, and the finished markup is stored in printDto.content.
 * renderPosPrintAmt follows the same pattern with a price and amount layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RIAppService
    {
        #region Page列表
        /// <summary>
        /// The base expression is computed first and kept for any key not listed, including null,
        /// which matches no case. A listed key replaces it with a one-column anonymous projection;
        /// for example "tax" gives e =&gt; new { e.tax }. Keys must match exactly, including case.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            var expression = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "orgi_price":
                    expression = e => new { e.orgi_price };
                    break;
                case "valid_price":
                    expression = e => new { e.valid_price };
                    break;
                case "order_qty":
                    expression = e => new { e.order_qty };
                    break;
                case "large_qty":
                    expression = e => new { e.large_qty };
                    break;
                case "tax":
                    expression = e => new { e.tax };
                    break;
                case "cost_price":
                    expression = e => new { e.cost_price };
                    break;
                case "send_qty":
                    expression = e => new { e.send_qty };
                    break;
                case "sale_price":
                    expression = e => new { e.sale_price };
                    break;
                case "num1":
                    expression = e => new { e.num1 };
                    break;
                case "come_num":
                    expression = e => new { e.come_num };
                    break;
                case "produce_date":
                    expression = e => new { e.produce_date };
                    break;
                case "valid_date":
                    expression = e => new { e.valid_date };
                    break;
            }

            return expression;
        }
        /// <summary>
        /// Works like the entity version, but sorts a DTO list in memory, so it can also sort by
        /// derived or joined fields such as sale_amt, item_clsname or place_name. Values are
        /// returned as object, and unlisted keys keep the base selector.
        /// </summary>
        protected override Func<RIDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            var result = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {

                case "sale_price":
                    result = (e) => e.sale_price;
                    break;
                case "valid_price":
                    result = (e) => e.valid_price;
                    break;
                case "sale_amt":
                    result = (e) => e.sale_amt;
                    break;
                case "send_qty":
                    result = (e) => e.send_qty;
                    break;
                case "send_amt":
                    result = (e) => e.send_amt;
                    break;
                case "stock_type":
                    result = (e) => e.stock_type;
                    break;
                case "item_barcode":
                    result = (e) => e.item_barcode;
                    break;
                case "num1":
                    result = (e) => e.num1;
                    break;
                case "total_qty":
                    result = (e) => e.total_qty;
                    break;
                case "orgi_price":
                    result = (e) => e.orgi_price;
                    break;
                case "orgi_amt":
                    result = (e) => e.orgi_amt;
                    break;
                case "item_clsno":
                    result = (e) => e.item_clsno;
                    break;
                case "item_clsname":
                    result = (e) => e.item_clsname;
                    break;
                case "item_brand":
                    result = (e) => e.item_brand;
                    break;
                case "item_brandname":
                    result = (e) => e.item_brandname;
                    break;
                case "main_supcust":
                    result = (e) => e.main_supcust;
                    break;
                case "product_area":
                    result = (e) => e.product_area;
                    break;
                case "produce_date":
                    result = (e) => e.produce_date;
                    break;
                case "valid_date":
                    result = (e) => e.valid_date;
                    break;
                case "base_price":
                    result = (e) => e.base_price;
                    break;
                case "valid_days":
                    result = (e) => e.valid_days;
                    break;
                case "place_no":
                    result = (e) => e.place_no;
                    break;
                case "place_name":
                    result = (e) => e.place_name;
                    break;
                case "package_ratio":
                    result = (e) => e.package_ratio;
                    break;
            }

            return result;
        }

        /// <summary>
        /// The table is written top to bottom in a fixed order. printDto width, font size, title
        /// height and title are inserted unencoded, while master text fields are HTML-encoded.
        /// sheet_no, voucher_no, cust_name and branch_name are trimmed first, so they must not be
        /// null.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">原单号:" + WebUtility.HtmlEncode(master.voucher_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">客户:" + WebUtility.HtmlEncode(master.cust_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">发货仓库:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // A missing work_date prints an empty value rather than a default date.
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            
            // The detail table is nested inside a single cell that spans both outer columns, so
            // its own column widths are independent of the outer table.
            sb.Append("<tr><td  colspan=\"2\">");

            // qty starts at zero and is filled by renderPosPrintQty through ref. It is the only
            // accumulator handed over.
            decimal qty = 0, amt = 0;
            renderPosPrintQty(printDto, master, details,  sb,ref qty);
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The total is the sum of each line's real_qty after rounding to two places with
            // Math.Round's default to-even rule. For example, 1.005 and 2.015 round to 1.00 and
            // 2.02, giving 3.02.
            sb.Append("<tr><td  >数量合计:</td><td align=\"right\">" + qty.ToString() + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// Appends a two-column inner table with a header row, then two rows per detail: item
        /// number and name, then the quantity. total is not reset here, so it adds onto whatever
        /// the caller passed in.
        /// </summary>
        void renderPosPrintQty(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details, StringBuilder sb,ref decimal total)
        {
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">"); 
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            

            var real_qty = 0m;
            var rqty = 0m;
            var sub_amt = 0m;
            var sqty = 0m;
            foreach (var item in details)
            {
                // Null quantities and prices are treated as zero, so a line with no real_qty
                // prints 0 and adds nothing to the total.
                real_qty = item.real_qty.HasValue ? item.real_qty.Value : 0m;
                rqty = item.valid_price.HasValue ? item.valid_price.Value : 0m;
                sub_amt = item.sub_amt.HasValue ? item.sub_amt.Value : 0m;
                sqty = item.send_qty.HasValue ? item.send_qty.Value : 0m;
                // item_no and item_name are trimmed before encoding, so every detail must carry
                // both values.
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"left\">{0}/{1}</td></tr>" ,
                    WebUtility.HtmlEncode(item.item_no.Trim()), WebUtility.HtmlEncode(item.item_name.Trim()));
                // The quantity is rounded to at most two decimals without padding, so 5 prints as
                // 5 and 2.456 prints as 2.46. The cell is left open so an optional suffix can
                // follow.
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"right\">{0}", Convert.ToDecimal(Math.Round(real_qty,2)).ToString().Trim());
                // The send_qty suffix appears only when it is positive. Zero or missing values add
                // nothing.
                if(sqty>0)
                {
                    sb.AppendFormat("(赠:{0})", Convert.ToDecimal(Math.Round(sqty,2)).ToString().Trim());
                }
                // Closes the cell and row opened for the quantity, after any suffix.
                sb.AppendFormat("</td></tr>");


                // Only real_qty counts toward the total; send_qty is shown but never summed.
                total += Math.Round(real_qty,2);
                
            }
            sb.Append("</table>");            
        }
        /// <summary>
        /// Amount variant. Each detail gets a name row spanning three columns, then a row whose
        /// first cell spans two columns for the unit price, with the amount in the third. total
        /// accumulates rounded sub_amt values onto the caller's starting value.
        /// </summary>
        void renderPosPrintAmt(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details, StringBuilder sb, ref decimal total)
        {
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td style=\"width:15%\" align=\"right\">单价</td><td style=\"width:50%\" align=\"right\">金额</td></tr>");

            var rqty = 0m;
            var amt = 0m;
            foreach (var item in details)
            {
                // The unit price comes from valid_price and the amount from sub_amt; a null in
                // either becomes zero.
                rqty = item.valid_price.HasValue ? item.valid_price.Value : 0m;
                amt = item.sub_amt.HasValue ? item.sub_amt.Value : 0m;

                sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">{0}/{1}</td></tr>",
                    WebUtility.HtmlEncode(item.item_no.Trim()), WebUtility.HtmlEncode(item.item_name.Trim()));
                sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>", Convert.ToDecimal(Math.Round(rqty, 2)).ToString().Trim());
                sb.AppendFormat("                  <td align=\"right\">{0}</td></tr>", Convert.ToDecimal(Math.Round(amt, 2)).ToString().Trim());

                // The total adds line amounts already rounded to two places, so it can differ from
                // rounding the raw sum. For example, 0.005 and 0.005 each round to 0.00 and total
                // 0.00, while their raw sum would round to 0.01.
                total += Math.Round(amt, 2);

            }
            sb.Append("</table>");
        }
        #endregion
    }

}
