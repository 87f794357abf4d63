/*
 * Builds query filters for loading barcode stock rows and renders a return guide sheet as an HTML
 * receipt for POS printing. The filter method turns request parameters into a list of predicates
 * that the caller combines. The print method reads one system setting to choose between a
 * two-column and a three-column item layout. It then writes the header, the item rows, a rounded
 * quantity total, the memo and two signature rows into printDto.content.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ReturnGuideAppService


    {
        /// <summary>
        /// Each returned predicate is a separate condition on t_im_barcode_stock. Optional
        /// conditions are added only when their parameter is present.
        /// </summary>
        protected override List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<t_im_barcode_stock, bool>>> lstWhere = new List<Expression<Func<t_im_barcode_stock, bool>>>();
            // A missing itemNo key, or a null value, becomes an empty string, so the item filter
            // then compares item_no against "".
            var item_no = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");

            lstWhere.Add(e => e.item_no == item_no);

            // The barcode substring filter is skipped when query is absent or empty, so every
            // barcode of the item matches.
            var queryText = Convert.ToString(dicQueryParams.ContainsKey("query") ? dicQueryParams["query"] : "");
            if (!string.IsNullOrEmpty(queryText))
            {
                lstWhere.Add(e => e.item_barcode.Contains(queryText));
            }

            // When checked is present and converts to true, only rows with positive stock_qty are
            // kept. A value that fails conversion falls back to false.
            if (dicQueryParams.ContainsKey("checked") && SIConverter.TryBool(dicQueryParams["checked"], false))
            {
                lstWhere.Add(e => e.stock_qty > 0);
            }

            return lstWhere;
        }


        public override void CreatePosPrintContent(PosPrintDTO printDto, ROMasterDTO master, List<ReturnGuideDetailDTO> details)
        {
            // The layout adds a stock quantity column only when the purchase_kcsl setting equals
            // "1". Any other value, or the "0" default, keeps the two-column layout.
            var bs = _sysSrv.GetSystemValByVarId("purchase_kcsl", "0",true) == "1";

            StringBuilder strHtml = new StringBuilder();

            strHtml.Append("<table border=\"0\"   class=\"posprint\"  style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");

            strHtml.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");

            strHtml.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            // Trim is called without a null check on sheet_no, sup_name and branch_name.
            // voucher_no and work_date are checked for null first.
            strHtml.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");

            strHtml.Append("<tr><td  colspan=\"2\">订单号:" + (master.voucher_no == null ? "" : WebUtility.HtmlEncode(master.voucher_no.Trim())) + "</td></tr>");

            strHtml.Append("<tr><td  colspan=\"2\">供应商:" + WebUtility.HtmlEncode(master.sup_name.Trim()) + "</td></tr>");

            strHtml.Append("<tr><td  colspan=\"2\">收货仓库:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");

            strHtml.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");

            strHtml.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");

            strHtml.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");

            strHtml.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            strHtml.Append("<tr><td  colspan=\"2\">");

            strHtml.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");

            // The header row must match the column count used by the item rows below: 2 columns in
            // one mode and 3 in the other.
            if (!bs)
            {
                strHtml.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            }
            else
            {
                strHtml.Append("<tr><td style=\"width:50%\">货号/品名</td><td  style=\"width:20%\" align=\"right\">数量</td><td  style=\"width:30%\" align=\"right\">库存数量</td></tr>");
            }



            // The total is kept outside the layout branch, so it is computed the same way in both
            // modes.
            decimal qty = 0;
            foreach (var item in details)
            {
                if (!bs)
                {
                    strHtml.AppendFormat("<tr><td colspan=\"2\">{0}/{1}</td></tr>", WebUtility.HtmlEncode(item.item_no.Trim()), WebUtility.HtmlEncode(item.item_name.Trim()));
                    strHtml.Append("<tr><td colspan=\"2\" align=\"right\">" + Math.Round(Convert.ToDecimal(item.real_qty), 2).ToString().Trim() + "</td></tr>");
                }
                else
                {

                    strHtml.AppendFormat("<tr><td colspan=\"3\">{0}/{1}</td></tr>", WebUtility.HtmlEncode(item.item_no.Trim()), WebUtility.HtmlEncode(item.item_name.Trim()));

                    // The empty first cell aligns the quantities under the quantity and stock
                    // headers.
                    strHtml.AppendFormat("<tr><td></td><td colspan=\"1\" align=\"right\">{0}</td><td colspan=\"1\" align=\"right\">{1}</td></tr>",
                        Math.Round(Convert.ToDecimal(item.real_qty), 2).ToString().Trim(),
                        Math.Round(Convert.ToDecimal(item.stock_qty), 2).ToString().Trim());
                }
                // Each quantity is rounded to 2 places before it is added. For example, 1.234 and
                // 2.346 become 1.23 + 2.35 = 3.58.
                qty += Math.Round(Convert.ToDecimal(item.real_qty), 2);
            }

            strHtml.Append("</table>");

            strHtml.Append("</td></tr>");



            strHtml.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            // The total row stays in the outer two-column table regardless of the inner layout.
            strHtml.Append("<tr><td>合计:</td><td align=\"right\">" + qty.ToString() + "</td></tr>");

            strHtml.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");

            strHtml.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");

            strHtml.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");

            strHtml.Append("</table>");

            // The caller receives the HTML only through printDto.content. This method returns
            // nothing.
            printDto.content = strHtml.ToString();
        }
    }
}
