/*
 * Provides two overrides for the sheet detail service: one maps a column name to a sort key for
 * detail rows, and one builds the HTML content for printing a sales sheet on a receipt printer.
 * The print method reads the "so_pos_paper_80" system setting to choose between an 80-width layout
 * and the default layout. It then appends header rows from the master record and from customer and
 * warehouse lookups. Item rows go to a layout-specific helper that adds up the quantity and amount
 * totals by reference. The totals and memo rows follow, and the finished markup is stored on the
 * print DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {
        protected override Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base selector is the fallback, so an order key not listed below, such as "xyz",
            // keeps the base result, while "tax" replaces it with a tax selector.
            Expression<Func<t_wm_sheet_detail, object>> result = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "orgi_price":
                    // Each case wraps one column in a one-member anonymous object, so every
                    // selector fits the object-returning expression type in the same way.
                    result = e => new { e.orgi_price };
                    break;
                case "valid_price":
                    result = e => new { e.valid_price };
                    break;
                case "order_qty":
                    result = e => new { e.order_qty };
                    break;
                case "large_qty":
                    result = e => new { e.large_qty };
                    break;
                case "tax":
                    result = e => new { e.tax };
                    break;
                case "cost_price":
                    result = e => new { e.cost_price };
                    break;
                case "send_qty":
                    result = e => new { e.send_qty };
                    break;
                case "sale_price":
                    result = e => new { e.sale_price };
                    break;
                case "num1":
                    result = e => new { e.num1 };
                    break;
                case "come_num":
                    result = e => new { e.come_num };
                    break;
                case "produce_date":
                    result = e => new { e.produce_date };
                    break;
                case "valid_date":
                    result = e => new { e.valid_date };
                    break;
            }

            return result;
        }



        /// <summary>
        /// 打印处理
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details)
        {
            ///收银机纸张是80宽度时候采用特殊格式化
            if (this.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                // The setting is read with default "0", so a missing value keeps the caller's
                // width. Only "1" forces the fixed 248px width, and this must happen before the
                // table tag below reads tbWidth.
                printDto.tbWidth = "248px";
            }
            ///构建内容
            StringBuilder html = new StringBuilder();
            // The table width, font size and title height all come from printDto, so their units
            // must already be CSS-ready strings such as "248px".
            html.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            html.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">批发销售单</td></tr>");
            if (this.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                // The 80-width layout uses a longer dash rule than the default branch, and nowrap
                // with hidden overflow keeps the rule on one line.
                html.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">-----------------------------------------------</td></tr>");
            }
            else
            {
                html.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            }
            // Text from the master record is HTML-encoded before it is appended. voucher_no is
            // coalesced to an empty string before Trim, while the sheet, customer and branch
            // fields are trimmed as they are.
            html.Append("<tr><td  colspan=\"2\">No：" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">订单号：" + System.Net.WebUtility.HtmlEncode((master.voucher_no ?? "").Trim()) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">客户：" + System.Net.WebUtility.HtmlEncode(master.cust_name.Trim()) + "</td></tr>");
            // The customer rows are written only when the lookup returns entries, and they then
            // index the "sup_addr" and "sup_tel" keys directly, so a non-empty result must contain
            // both keys.
            Dictionary<string, string> cst = clientDetail(master.cust_no.Trim());
            if (cst.Count > 0)
            {
                html.Append("<tr><td  colspan=\"2\">客户地址：" + System.Net.WebUtility.HtmlEncode(cst["sup_addr"].ToString().Trim()) + "</td></tr>");
                html.Append("<tr><td  colspan=\"2\">客户电话：" + System.Net.WebUtility.HtmlEncode(cst["sup_tel"].ToString().Trim()) + "</td></tr>");
            }
            html.Append("<tr><td  colspan=\"2\">发货仓库：" + System.Net.WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // The warehouse lookup follows the same rule: a non-empty result must hold "address"
            // and "branch_tel".
            Dictionary<string, string> wahouse = branchDetail(master.branch_no.Trim());
            if (wahouse.Count > 0)
            {
                html.Append("<tr><td  colspan=\"2\">仓库地址：" + System.Net.WebUtility.HtmlEncode(wahouse["address"].ToString().Trim()) + "</td></tr>");
                html.Append("<tr><td  colspan=\"2\">仓库电话：" + System.Net.WebUtility.HtmlEncode(wahouse["branch_tel"].ToString().Trim()) + "</td></tr>");
            }
            // A null work_date prints an empty value. Otherwise the default ToString format is
            // used, unlike the fixed format of the print time below.
            html.Append("<tr><td  colspan=\"2\">审核时间：" + (master.work_date == null ? "" : System.Net.WebUtility.HtmlEncode(master.work_date.ToString())) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">审核人：" + System.Net.WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            // The print time is the local time when the content is built, in the fixed format
            // "yyyy/MM/dd HH:mm:ss".
            html.Append("<tr><td  colspan=\"2\">打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "</td></tr>");
            if (this.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                html.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">-----------------------------------------------</td></tr>");
            }
            else
            {
                html.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            }
            // All item lines go inside this single two-column cell, which the renderer fills.
            html.Append("<tr><td  colspan=\"2\">");
            // Both totals start at zero and are passed by ref, so the renderer's running sums
            // reach the total rows below.
            decimal t_qty = 0;
            decimal t_amt = 0;
            ///根据收银机纸张宽度80还是50有不同的渲染方式
            if (this.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                // The 80-width renderer is chosen under the same setting check that picked the
                // width and the dash rules.
                renderPosPrintQtyAndAmt80(printDto, master, details, html, ref t_qty, ref t_amt);
            }
            else
            {
                renderPosPrintQtyAndAmt(printDto, master, details, html, ref t_qty, ref t_amt);
            }
            html.Append("</td></tr>");
            if (this.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                html.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">-----------------------------------------------</td></tr>");
            }
            else
            {
                html.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            }
            // The totals print with decimal ToString, so they keep whatever scale the renderer's
            // sums carry, for example 12.50.
            html.Append("<tr><td  >合计数量:</td><td align=\"right\">" + t_qty.ToString() + "</td></tr>");
            html.Append("<tr><td  >合计金额:</td><td align=\"right\">" + t_amt.ToString() + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            html.Append("</table>");
            // The method returns nothing, so the caller reads the finished HTML from
            // printDto.content.
            printDto.content = html.ToString();
        }
    }
}
