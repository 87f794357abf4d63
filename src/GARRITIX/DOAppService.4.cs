using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.EnumDefine;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService : BaseBusinessAppService<DOMasterDTO, DODetailDTO,DOOrderDTO, DOItemDTO, Entity.t_im_sheet_master, Entity.t_im_sheet_detail>
    {
        //排序显示单据列表
        public List<dynamic> SortSheetNoList(List<dynamic> dtos, string sort = null, bool asc = false)
        {
            // A null or empty sort key, or a key not listed below, returns the list in its
            // incoming order.
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    // Every case builds a new list, so the caller's list is never reordered. The
                    // keys must match the column names the grid sends, including their case.
                    case "sheet_no":
                        if (asc) dtos = dtos.OrderBy(e => e.sheet_no).ToList();
                        else dtos = dtos.OrderByDescending(e => e.sheet_no).ToList();
                        break;
                    case "order_status":
                        if (asc) dtos = dtos.OrderBy(e => e.order_status).ToList();
                        else dtos = dtos.OrderByDescending(e => e.order_status).ToList();
                        break;
                    case "branch_name":
                        if (asc) dtos = dtos.OrderBy(e => e.branch_name).ToList();
                        else dtos = dtos.OrderByDescending(e => e.branch_name).ToList();
                        break;
                    case "d_branch_name":
                        if (asc) dtos = dtos.OrderBy(e => e.d_branch_name).ToList();
                        else dtos = dtos.OrderByDescending(e => e.d_branch_name).ToList();
                        break;
                    case "Used_VoucherText":
                        if (asc) dtos = dtos.OrderBy(e => e.Used_VoucherText).ToList();
                        else dtos = dtos.OrderByDescending(e => e.Used_VoucherText).ToList();
                        break;
                    case "memo":
                        if (asc) dtos = dtos.OrderBy(e => e.memo).ToList();
                        else dtos = dtos.OrderByDescending(e => e.memo).ToList();
                        break;
                    case "Used_Voucher":
                        if (asc) dtos = dtos.OrderBy(e => e.Used_Voucher).ToList();
                        else dtos = dtos.OrderByDescending(e => e.Used_Voucher).ToList();
                        break;
                    // This sorts by the full date and time, while the day filter below compares
                    // dates only.
                    case "oper_date":
                        if (asc) dtos = dtos.OrderBy(e => e.oper_date).ToList();
                        else dtos = dtos.OrderByDescending(e => e.oper_date).ToList();
                        break;
                    case "supply_name":
                        if (asc) dtos = dtos.OrderBy(e => e.supply_name).ToList();
                        else dtos = dtos.OrderByDescending(e => e.supply_name).ToList();
                        break;
                    case "oper_id":
                        if (asc) dtos = dtos.OrderBy(e => e.oper_id).ToList();
                        else dtos = dtos.OrderByDescending(e => e.oper_id).ToList();
                        break;
                }
            }
            return dtos;
        }

        //查看单据按天数
        public List<dynamic> SelecDtoBySheetDay(List<dynamic> dtos)
        {
            string sheet_day = sysSetSrv.GetSystemValByVarId("in_sheet_day");
            
           
                // When the setting is missing or empty, the list is returned unfiltered.
                if (!string.IsNullOrEmpty(sheet_day))
                {

                    // The setting is a count of days back from today. For example, "7" keeps
                    // sheets dated from seven days ago through today. A value that is not an
                    // integer makes int.Parse throw.
                    dynamic dtFrom = DateTime.Today.AddDays(-int.Parse(sheet_day));
                    // dtFrom is typed dynamic, so this comparison binds at run time against
                    // whatever type oper_date has; only the date part of oper_date is compared, so
                    // a sheet made at any time on the boundary day is kept.
                    dtos = dtos.Where(e => e.oper_date.Date >= dtFrom).ToList();
                }
           
            
            return dtos;
        }

        public override void CreatePosPrintContent(PosPrintDTO printDto, DOMasterDTO master, List<DODetailDTO> details)
        {
            var sb = new StringBuilder();
            if (string.IsNullOrEmpty(printDto.title))
            {
                printDto.title = "直调出库单";
            }
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + WebUtility.HtmlEncode(printDto.title) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // Trim is called on sheet_no, branch_name and d_branch_name, so all three must be
            // non-null. The fields passed straight to HtmlEncode do not have that requirement.
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调出:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调入:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // work_date is not HTML-encoded here. It is the only master field written without
            // encoding.
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            // The nested items table is 97% wide, which leaves a margin inside the outer slip
            // width for the right-aligned quantities.
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
             
            //增加自编码作为条码
            if (_sysSetSrv.GetSystemValByVarId("pos_print_item_subno", "0") == "1")
            {
                sb.Append("<tr><td style=\"width:70%\">自编码/品名(单位)</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            }
            else
            {
                sb.Append("<tr><td style=\"width:70%\">货号/品名(单位)</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");

            }
            decimal sumQty = 0;
            foreach (var row in details)
            {
                // The setting is read again for every row. It must give the same answer as the
                // header check above, or the code column will not match its heading.
                if (_sysSetSrv.GetSystemValByVarId("pos_print_item_subno", "0") == "1")
                {
                    // The code goes on its own full-width line, ending in "/", and the name and
                    // unit follow on the next row. This keeps long codes from squeezing the
                    // quantity column.
                    sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(row.item_subno.Trim()) + "/</td></tr>");

                }
                else
                {
                    sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(row.item_no.Trim()) + "/</td></tr>");
                }
                // Each quantity is rounded to two places before it is shown and before it is
                // added. The total therefore equals the sum of the printed figures. For example,
                // 1.005 + 1.005 prints 1.01 and 1.01, with a total of 2.02.
                sb.Append("<tr><td>" + WebUtility.HtmlEncode(row.item_name.Trim()) + "(" + WebUtility.HtmlEncode(row.unit_no.Trim()) + ")</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(row.real_qty), 2).ToString().Trim() + "</td></tr>");
                sumQty += Math.Round(Convert.ToDecimal(row.real_qty), 2);
            }
           
            sb.Append("</table>");
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The trailing non-breaking space keeps the total from touching the right edge of the
            // slip.
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + sumQty.ToString() + "&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            // The fixed 50px heights leave blank space on the paper for handwritten signatures.
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");

            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");

            sb.Append("</table>");
            printDto.content = sb.ToString();
        }
    }
}
