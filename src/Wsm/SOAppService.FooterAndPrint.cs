/*
 * Builds the summary footer row and the printable forms of a wholesale sales order. GetFooterDTO
 * adds up the detail rows into one row labelled "合计". CreatePosPrintContent writes an HTML table
 * into a PosPrintDTO, and CreateBluetoothPrintContent joins text chunks from BluetoothPrintHelper
 * into one string. Both print paths look up the customer's address and phone through clientDetail.
 * The POS path also looks up the warehouse through branchDetail, and it reads the so_pos_paper_80
 * setting again at each point to choose the table width, the divider length and the detail
 * renderer. UpdateStockInfoForReferenceInfo fills a reference item's stock quantity for the branch
 * named in the query parameters.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发销售单应用服务
    /// </summary>
    public partial class SOAppService
    {
        /// <summary>
        /// 生成底部DTO
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<SODetailDTO> GetFooterDTO(List<SODetailDTO> details)
        {
            var footers = new List<SODetailDTO>();
            // A null or empty list skips the summing entirely, so control falls through to the
            // blank footer below.
            if (details != null && details.Count > 0)
            {
                // These are running totals, and each nullable field counts as 0 when it is null.
                // For example, rows with sale_amt 10, null and 5.5 give a sale_amt total of 15.5.
                decimal large_qty = 0;
                decimal real_qty = 0;
                decimal send_qty = 0;
                decimal total_qty = 0;
                decimal stock_qty = 0;
                decimal sub_amt = 0;
                decimal sale_amt = 0;
                decimal tax_amt = 0;
                decimal orgi_amt = 0;
                decimal send_amt = 0;
                decimal untaxed_income = 0;
                decimal cost_price = 0;
                decimal cost_amt = 0;
                foreach (SODetailDTO d in details)
                {
                    large_qty += d.large_qty == null ? 0 : (decimal)d.large_qty;
                    real_qty += d.real_qty == null ? 0 : (decimal)d.real_qty;
                    send_qty += d.send_qty == null ? 0 : (decimal)d.send_qty;
                    total_qty += d.total_qty == null ? 0 : (decimal)d.total_qty;
                    stock_qty += d.stock_qty == null ? 0 : (decimal)d.stock_qty;
                    sub_amt += d.sub_amt == null ? 0 : (decimal)d.sub_amt;
                    sale_amt += d.sale_amt == null ? 0 : (decimal)d.sale_amt;
                    tax_amt += d.tax_amt == null ? 0 : (decimal)d.tax_amt;
                    orgi_amt += d.orgi_amt == null ? 0 : (decimal)d.orgi_amt;
                    send_amt += d.send_amt == null ? 0 : (decimal)d.send_amt;
                    untaxed_income += d.untaxed_income == null ? 0 : (decimal)d.untaxed_income;
                    cost_price += d.cost_price == null ? 0 : (decimal)d.cost_price;
                    cost_amt += d.cost_amt == null ? 0 : (decimal)d.cost_amt;
                }
                // The totals go into a single new DTO whose item_no carries the "合计" label, so the
                // client can tell this row apart from the detail rows.
                var footer = new SODetailDTO();
                footer.item_no = "合计";
                footer.large_qty = large_qty;
                footer.real_qty = real_qty;
                footer.send_qty = send_qty;
                footer.total_qty = total_qty;
                footer.stock_qty = stock_qty;
                footer.sub_amt = sub_amt;
                footer.sale_amt = sale_amt;
                footer.tax_amt = tax_amt;
                footer.orgi_amt = orgi_amt;
                footer.send_amt = send_amt;
                footer.untaxed_income = untaxed_income;
                footer.cost_amt = cost_amt;
                footers.Add(footer);
            }
            if (footers.Count == 0) //没有数据的话显示空白底部，保证客户端始终能解析
            {
                var footer = new SODetailDTO();
                footer.item_no = "合计";
                footers.Add(footer);
            }
            // Both branches add exactly one row, so the returned list always holds a single
            // footer, whether or not there were details.
            return footers;
        }







        public override void UpdateStockInfoForReferenceInfo(EVMETOR.ESHOP5.Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // If the branchNo key is missing, an empty string is passed as the branch. The stock
            // quantity is written straight onto the passed-in obj instead of being returned.
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }


        /// <summary>
        /// 生成POS单据打印内容
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public override void CreatePosPrintContent(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details)
        {
            // When the setting reads "1", the fixed 248px width replaces whatever tbWidth the
            // caller supplied. Otherwise the caller's width is kept.
            if (base.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                printDto.tbWidth = "248px";
            }
            var sb = new StringBuilder();
            // The table has two columns. Most rows span both columns, and only the two total rows
            // split into a label and a right-aligned value.
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + "批发销售单" + "</td></tr>");
            if (base.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                // The divider is longer on the 80 paper. nowrap together with overflow hidden
                // clips any dashes that do not fit the cell width.
                sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">-----------------------------------------------</td></tr>");
            }
            else
            {
                sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            }
            // Text from the master is HTML-encoded before it goes into the markup. Only voucher_no
            // is checked for null, while sheet_no, cust_name, cust_no, branch_name and branch_no
            // are trimmed directly, so they must be non-null.
            sb.Append("<tr><td  colspan=\"2\">No：" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">订单号：" + (master.voucher_no == null ? "" : WebUtility.HtmlEncode(master.voucher_no.Trim())) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">客户：" + WebUtility.HtmlEncode(master.cust_name.Trim()) + "</td></tr>");
            // When clientDetail returns an empty dictionary, the address and phone rows are left
            // out. A non-empty dictionary must contain the sup_addr and sup_tel keys.
            Dictionary<string, string> res = clientDetail(master.cust_no.Trim());
            if (res.Count > 0)
            {
                sb.Append("<tr><td  colspan=\"2\">客户地址：" + WebUtility.HtmlEncode(res["sup_addr"].ToString().Trim()) + "</td></tr>");
                sb.Append("<tr><td  colspan=\"2\">客户电话：" + WebUtility.HtmlEncode(res["sup_tel"].ToString().Trim()) + "</td></tr>");
            }
            sb.Append("<tr><td  colspan=\"2\">发货仓库：" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // The warehouse lookup follows the same pattern: an empty result skips the rows, and a
            // filled one must contain address and branch_tel.
            Dictionary<string, string> data = branchDetail(master.branch_no.Trim());
            if (data.Count > 0)
            {
                sb.Append("<tr><td  colspan=\"2\">仓库地址：" + WebUtility.HtmlEncode(data["address"].ToString().Trim()) + "</td></tr>");
                sb.Append("<tr><td  colspan=\"2\">仓库电话：" + WebUtility.HtmlEncode(data["branch_tel"].ToString().Trim()) + "</td></tr>");
            }
            // work_date uses the default ToString formatting, or an empty string when null. The
            // print time below uses a fixed yyyy/MM/dd HH:mm:ss pattern.
            sb.Append("<tr><td  colspan=\"2\">审核时间：" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "</td></tr>");
            if (base.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">-----------------------------------------------</td></tr>");
            }
            else
            {
                sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            }
            // All detail lines go into this one cell spanning both columns. The renderer matching
            // the paper setting writes them and passes the quantity and amount totals back through
            // ref.
            sb.Append("<tr><td  colspan=\"2\">");
            decimal total_qty = 0;
            decimal total_amt = 0;
            if (base.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                renderPosPrintQtyAndAmt80(printDto, master, details, sb, ref total_qty, ref total_amt);
            }
            else
            {
                renderPosPrintQtyAndAmt(printDto, master, details, sb, ref total_qty, ref total_amt);
            }
            sb.Append("</td></tr>");
            if (base.sysSetSrv.GetSystemValByVarId("so_pos_paper_80", "0", true) == "1")
            {
                sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">-----------------------------------------------</td></tr>");
            }
            else
            {
                sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            }
            // The totals come from the renderer's ref results and are printed with plain decimal
            // ToString, with no rounding applied here.
            sb.Append("<tr><td  >合计数量:</td><td align=\"right\">" + total_qty.ToString() + "</td></tr>");
            sb.Append("<tr><td  >合计金额:</td><td align=\"right\">" + total_amt.ToString() + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");

            sb.Append("</table>");
            // The finished markup is stored on printDto, so the caller reads the result from the
            // DTO instead of a return value.
            printDto.content = sb.ToString();
        }


        /// <summary>
        /// 生成蓝牙单据打印内容
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public override string CreateBluetoothPrintContent(SOMasterDTO master, List<SODetailDTO> details)
        {
            // Output builds up as bytes produced by GetText and is decoded back into a string only
            // at the end.
            List<byte> bytes = new List<byte>();
            BluetoothPrintHelper bluetoothPritn = new BluetoothPrintHelper();
            bytes.AddRange(bluetoothPritn.GetText("批发销售单" + "\n"));
            // The header lines are collected in a StringBuilder and passed to GetText in a single
            // call, between two DashLine2 separators.
            StringBuilder info = new StringBuilder();
            info.Append(bluetoothPritn.DashLine2);
            info.Append("No:" + master.sheet_no + "\n");
            // When voucher_no is null or empty, the label is printed followed only by a newline.
            info.Append("订单号:" + ((string.IsNullOrEmpty(master.voucher_no)) ? "\n" : master.voucher_no.Trim() + "\n"));
            info.Append("客户:" + master.cust_name.Trim() + "\n");
            Dictionary<string, string> res = clientDetail(master.cust_no.Trim());
            if (res.Count > 0)
            {
                info.Append("客户地址:" + res["sup_addr"].ToString().Trim() + "\n");
                info.Append("客户电话:" + res["sup_tel"].ToString().Trim() + "\n");
            }
            info.Append("审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "\n");
            info.Append("审核人:" + master.confirm_manName + "\n");
            info.Append("制单人:" + master.oper_name + "\n");
            // When pos_print_cor_name reads "1", the first row of t_sys_customer supplies the
            // company name. An empty table prints an empty name.
            bool printCorName = _sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0", true) == "1" ? true : false;
            if(printCorName)//是否打印公司名称
            {
                var custList = this.Repository.t_sys_customer.ToList();
                string corName = custList.Count > 0 ? custList[0].name : "";
                info.Append("公司名称:" + corName + "\n");
            }

            info.Append("打印时间:" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\n");
            info.Append(bluetoothPritn.DashLine2);
            bytes.AddRange(bluetoothPritn.GetText(info.ToString()));
            decimal total_qty = 0;
            decimal total_amt = 0;
            // The column headings are padded to 6 characters, while the value columns below are
            // padded to 8, so the two are not tied to the same widths.
            bytes.AddRange(bluetoothPritn.GetText("货号/品名" + "\t\t" + "数量".PadLeft(6) + "单价".PadLeft(6) + "金额".PadLeft(6) + "\n"));
            foreach (var item in details)
            {
                // A null quantity, price or amount counts as 0 in both the printed line and the
                // totals.
                decimal real_qty = item.real_qty == null ? 0 : (decimal)item.real_qty;
                decimal valid_price = item.valid_price == null ? 0 : (decimal)item.valid_price;
                decimal sub_amt = item.sub_amt == null ? 0 : (decimal)item.sub_amt;
                decimal send_qty = item.send_qty == null ? 0 : (decimal)item.send_qty;
                bytes.AddRange(bluetoothPritn.GetText(item.item_no + "/" + item.item_name + "\n"));
                // Values are rounded to 2 decimals for printing. For example, real_qty 3 and
                // send_qty 1 print as "3(赠:1)" and add 1 + 3 = 4 to total_qty, but only sub_amt is
                // added to total_amt, so the gift adds nothing to the amount.
                string realQty = Math.Round(Convert.ToDecimal(real_qty), 2).ToString();
                if (send_qty > 0)
                {
                    realQty = realQty + string.Format("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty), 2).ToString().Trim());
                    total_qty += Math.Round(Convert.ToDecimal(send_qty), 2);
                }
                // The item number and name sit on their own line. The numbers follow on the next
                // line, indented and right-aligned in 8-character columns.
                bytes.AddRange(bluetoothPritn.GetText("         " + "\t\t"
                    + (realQty).PadLeft(8)
                    + Math.Round(Convert.ToDecimal(valid_price), 2).ToString().Trim().PadLeft(8)
                    + Math.Round(Convert.ToDecimal(sub_amt), 2).ToString().Trim().PadLeft(8)
                    + "\n"));
                total_qty += Math.Round(Convert.ToDecimal(real_qty), 2);
                total_amt += Math.Round(Convert.ToDecimal(sub_amt), 2);
            }
            bytes.AddRange(bluetoothPritn.GetText(bluetoothPritn.DashLine2));
            // The totals are right-aligned to a width of 20 after two tabs.
            bytes.AddRange(bluetoothPritn.GetText("合计数量:" + "\t\t" + total_qty.ToString().PadLeft(20).PadLeft(20) + "\n"));
            bytes.AddRange(bluetoothPritn.GetText("合计金额:" + "\t\t" + total_amt.ToString().PadLeft(20) + "\n"));
            bytes.AddRange(bluetoothPritn.GetText("备注:" + master.memo + "\n\n\n"));
            // The collected bytes are decoded as UTF-8 into the string that is returned to the
            // caller.
            string bluetoothPrintContent = Encoding.UTF8.GetString(bytes.ToArray());
            return bluetoothPrintContent;
        } 
    } 
}
