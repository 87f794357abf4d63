using AutoMapper;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Wsm.Dto;
using EVMETOR.ESHOP5.Common.Attributes;
using EVMETOR.ESHOP5.Common.Exceptions;
using EVMETOR.ESHOP5.Domain.Accounting;
using EVMETOR.ESHOP5.Domain.Base;
using EVMETOR.ESHOP5.Domain.CommStr;
using EVMETOR.ESHOP5.Domain.Condition;
using EVMETOR.ESHOP5.Domain.Other;
using EVMETOR.ESHOP5.Domain.Stock;
using EVMETOR.ESHOP5.Domain.Wsm;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Transactions;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService : WholesaleBusinessAppService<SOMasterDTO, SODetailDTO, SOOrderDTO, SOItemDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        protected override Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // Keys not matched below keep the base class's expression, so this switch only adds or
            // overrides database sort columns.
            var delegt = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "orgi_price":
                    // Each column is wrapped in a one-member anonymous type so Entity Framework
                    // can translate the sort. Returning a value-type column directly would add a
                    // boxing conversion to object, which LINQ to Entities cannot translate.
                    delegt = e => new { e.orgi_price };
                    break;
                case "valid_price":
                    delegt = e => new { e.valid_price };
                    break;
                case "order_qty":
                    delegt = e => new { e.order_qty };
                    break;
                case "large_qty":
                    delegt = e => new { e.large_qty };
                    break;
                case "tax":
                    delegt = e => new { e.tax };
                    break;
                case "cost_price":
                    delegt = e => new { e.cost_price };
                    break;
                case "send_qty":
                    delegt = e => new { e.send_qty };
                    break;
                case "sale_price":
                    delegt = e => new { e.sale_price };
                    break;
                case "num1":
                    delegt = e => new { e.num1 };
                    break;
                case "come_num":
                    delegt = e => new { e.come_num };
                    break;

                case "produce_date":
                    delegt = e => new { e.produce_date };
                    break;
                case "valid_date":
                    delegt = e => new { e.valid_date };
                    break;
            }

            return delegt;
        }

        /// <summary>
        /// This sorts in memory, so plain boxed property lambdas are enough here. Its key set
        /// differs from the query version: for example, sale_amt is only sortable here.
        /// </summary>
        protected override Func<SODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // Unmatched keys fall back to the base delegate, just like the query version.
            var delegt = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    delegt = (SODetailDTO e) => e.sale_price;
                    break;
                case "valid_price":
                    delegt = (SODetailDTO e) => e.valid_price;
                    break;
                case "sale_amt":
                    delegt = (SODetailDTO e) => e.sale_amt;
                    break;
                case "send_qty":
                    delegt = (SODetailDTO e) => e.send_qty;
                    break;
                case "send_amt":
                    delegt = (SODetailDTO e) => e.send_amt;
                    break;
                case "stock_type":
                    delegt = (SODetailDTO e) => e.stock_type;
                    break;
                case "item_barcode":
                    delegt = (SODetailDTO e) => e.item_barcode;
                    break;
                case "num1":
                    delegt = (SODetailDTO e) => e.num1;
                    break;
                case "total_qty":
                    delegt = (SODetailDTO e) => e.total_qty;
                    break;
                case "orgi_price":
                    delegt = (SODetailDTO e) => e.orgi_price;
                    break;
                case "orgi_amt":
                    delegt = (SODetailDTO e) => e.orgi_amt;
                    break;
                case "item_clsno":
                    delegt = (SODetailDTO e) => e.item_clsno;
                    break;
                case "item_clsname":
                    delegt = (SODetailDTO e) => e.item_clsname;
                    break;
                case "item_brand":
                    delegt = (SODetailDTO e) => e.item_brand;
                    break;
                case "item_brandname":
                    delegt = (SODetailDTO e) => e.item_brandname;
                    break;
                case "main_supcust":
                    delegt = (SODetailDTO e) => e.main_supcust;
                    break;
                case "product_area":
                    delegt = (SODetailDTO e) => e.product_area;
                    break;
                case "produce_date":
                    delegt = (SODetailDTO e) => e.produce_date;
                    break;
                case "valid_date":
                    delegt = (SODetailDTO e) => e.valid_date;
                    break;
                case "stock_qty":
                    delegt = (SODetailDTO e) => e.stock_qty;
                    break;
                case "base_price":
                    delegt = (SODetailDTO e) => e.base_price;
                    break;
                case "presell_qty":
                    delegt = (SODetailDTO e) => e.presell_qty;
                    break;
                case "valid_days":
                    delegt = (SODetailDTO e) => e.valid_days;
                    break;
                case "place_no":
                    delegt = (SODetailDTO e) => e.place_no;
                    break;
                case "place_name":
                    delegt = (SODetailDTO e) => e.place_name;
                    break;
                case "package_ratio":
                    delegt = (SODetailDTO e) => e.package_ratio;
                    break;
            }

            return delegt;
        }

        /// <summary>
        /// pos打印
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details)
        {
            // The setting defaults to "0" when unset. Only "1" selects the 80 mm layout; any other
            // value keeps the width already set on printDto.
            if (this.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                printDto.tbWidth = "248px";
            }
            StringBuilder content = new StringBuilder();

            // table
            content.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            content.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">批发销售单</td></tr>");
            if (this.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                // The longer dash rule matches the wider table. nowrap with overflow:hidden clips
                // it to the table width instead of letting it wrap.
                content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">-----------------------------------------------</td></tr>");
            }
            else
            {
                content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            }
            // 主表内容
            content.Append("<tr><td  colspan=\"2\">No：" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\">订单号：" + WebUtility.HtmlEncode((master.voucher_no ?? "").Trim()) + "</td></tr>");
            // sheet_no, cust_name, cust_no, branch_name and branch_no are trimmed without a null
            // check, so they must be non-null. voucher_no may be null and then prints empty.
            content.Append("<tr><td  colspan=\"2\">客户：" + WebUtility.HtmlEncode(master.cust_name.Trim()) + "</td></tr>");
            Dictionary<string, string> custDetail = clientDetail(master.cust_no.Trim());
            // Address and phone print only when the lookup returns entries. A non-empty result
            // must contain both sup_addr and sup_tel.
            if (custDetail.Count > 0)
            {
                content.Append("<tr><td  colspan=\"2\">客户地址：" + WebUtility.HtmlEncode(custDetail["sup_addr"].ToString().Trim()) + "</td></tr>");
                content.Append("<tr><td  colspan=\"2\">客户电话：" + WebUtility.HtmlEncode(custDetail["sup_tel"].ToString().Trim()) + "</td></tr>");
            }
            content.Append("<tr><td  colspan=\"2\">发货仓库：" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            Dictionary<string, string> branch = branchDetail(master.branch_no.Trim());
            // A non-empty branch lookup must contain both address and branch_tel.
            if (branch.Count > 0)
            {
                content.Append("<tr><td  colspan=\"2\">仓库地址：" + WebUtility.HtmlEncode(branch["address"].ToString().Trim()) + "</td></tr>");
                content.Append("<tr><td  colspan=\"2\">仓库电话：" + WebUtility.HtmlEncode(branch["branch_tel"].ToString().Trim()) + "</td></tr>");
            }
            // A null work_date prints as an empty value. Otherwise it uses the default DateTime
            // format of the current culture.
            content.Append("<tr><td  colspan=\"2\">审核时间：" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            // WebUtility.HtmlEncode returns null for null input, so a missing name, or a missing
            // memo below, prints as empty.
            content.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            // This is the server's local clock at render time, not the time the sheet was saved.
            content.Append("<tr><td  colspan=\"2\">打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "</td></tr>");
            if (this.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">-----------------------------------------------</td></tr>");
            }
            else
            {
                content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            }

            // All line rows are rendered inside this single two-column cell, so the renderer's
            // markup must close within it.
            content.Append("<tr><td  colspan=\"2\">");
            // 从表内容
            decimal total_qty = 0;
            // Both totals start at zero and are accumulated by the renderer through ref. With no
            // detail rows they print as 0.
            decimal total_amt_sum = 0;

            if (this.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                renderPosPrintQtyAndAmt80(printDto, master, details, content, ref total_qty, ref total_amt_sum);
            }
            else
            {
                renderPosPrintQtyAndAmt(printDto, master, details, content, ref total_qty, ref total_amt_sum);

            }

            content.Append("</td></tr>");
            if (this.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">-----------------------------------------------</td></tr>");
            }
            else
            {
                content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            }
            // decimal.ToString keeps the scale of the summed values and uses the current culture.
            // For example, 2.50 + 1.25 prints "3.75", and 1.50 + 1.50 prints "3.00".
            content.Append("<tr><td  >合计数量:</td><td align=\"right\">" + total_qty.ToString() + "</td></tr>");
            content.Append("<tr><td  >合计金额:</td><td align=\"right\">" + total_amt_sum.ToString() + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");

            content.Append("</table>");
            printDto.content = content.ToString();
        }
    }
}
