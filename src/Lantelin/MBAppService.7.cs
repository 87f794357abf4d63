using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.DataContext;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Data.SqlClient;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core.Extention;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 调拨单
    /// </summary>
    public partial class MBAppService : BaseBusinessAppService<MBMasterDTO, MBDetailDTO, MBOrderDTO, MBItemDTO, t_ms_sheet_master, t_ms_sheet_detail>
    {
        #region 扩展实现
        /// <summary>
        /// 导入调拨单
        /// </summary>
        /// <param name="voucherNo">单据号</param>
        /// <param name="sheetType">单据类型</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<MBDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType))
                throw new ArgumentNullException("sheetType");
            // Null paging values pass these checks and reach the repository as they are. A page
            // index of 0 is valid.
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<MBDetailDTO> ret = new List<MBDetailDTO>();
            //根据单据类型不同,从不同的数据表获数据
            switch (sheetType)
            {
                case "AP":
                    {
                        List<Expression<Func<t_ms_sheet_detail, bool>>> funcWheres = new List<Expression<Func<t_ms_sheet_detail, bool>>>();
                        funcWheres.Add(d => d.sheet_no == voucherNo);
                        var query = this.Repository.Query<t_ms_sheet_detail, decimal?>(
                                funcWheres,
                                d => d.row_id
                                , true
                                , pageIndex
                                , pageSize
                                , out total
                            );
                        List<MBDetailDTO> orderInfo = this.ConvertVoucher2DetailDTO(query);
                        // The converter result may be null or empty. Either way ret stays a
                        // non-null list.
                        if (orderInfo != null && orderInfo.Count > 0)
                            ret.AddRange(orderInfo);
                        break;
                    }
                case "PI":
                    {
                        List<Expression<Func<t_pm_sheet_detail, bool>>> funcWheres = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        funcWheres.Add(d => d.sheet_no == voucherNo);
                        var query = this.Repository.Query<t_pm_sheet_detail, decimal?>(
                            funcWheres,
                            d => d.row_id
                            , true
                            , pageIndex
                            , pageSize
                            , out total
                        );
                        // Same converter name, taking purchase-receipt detail rows instead of
                        // transfer rows.
                        var orderInfo = ConvertVoucher2DetailDTO(query);
                        if (orderInfo != null && orderInfo.Count > 0)
                            ret.AddRange(orderInfo);
                        break;
                    }
                // An unknown sheet type yields an empty list with total 0. total must be assigned
                // here because it is an out parameter.
                default:
                    total = 0;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// 获取调拨单列表
        /// </summary>
        /// <param name="sheetType">单据类型</param>
        /// <param name="tradeType">交易类型</param>
        /// <param name="query">查询过滤</param>
        /// <param name="pageIndex">页号,从0开始</param>
        /// <param name="pageSize">尺寸</param>
        /// <param name="total">记录条数</param>
        /// <returns></returns>
        public override List<Object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<Object> ret = new List<object>();
            //根据单据类型不同,从不同的数据表获数据
            switch (sheetType)
            {
                case "AP":
                    {
                        List<Expression<Func<t_ms_sheet_master, bool>>> funcWheres = new List<Expression<Func<t_ms_sheet_master, bool>>>();
                        // The sheet type code doubles as the transaction code stored in trans_no.
                        funcWheres.Add(m => m.trans_no == sheetType);
                        // A blank or whitespace-only search adds no filter. The query itself must
                        // be non-null because Trim is called on it.
                        if (!string.IsNullOrEmpty(query.Trim()))
                            funcWheres.Add(m => m.sheet_no.Contains(query.Trim()));
                        // Only approved sheets that are still open are listed: status 0, 1, 3 or
                        // unset. Status 3 counts as open here for AP but not for PI.
                        funcWheres.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                        var result = this.Repository.Query<t_ms_sheet_master, string>(
                            funcWheres,
                            m => m.sheet_no
                            , false
                            , pageIndex
                            , pageSize
                            , out total
                        );
                        ret = Convert2SheetNoDTO(result);
                        break;
                    }
                case "PI":
                    {
                        List<Expression<Func<t_pm_sheet_master, bool>>> funcWheres = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                        funcWheres.Add(m => m.trans_no == sheetType);
                        if (!string.IsNullOrEmpty(query.Trim()))
                            funcWheres.Add(m => m.sheet_no.Contains(query.Trim()));
                        // Unlike AP, status 3 is not accepted for PI sheets.
                        funcWheres.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == null));
                        var result = this.Repository.Query<t_pm_sheet_master, string>(
                            funcWheres,
                            m => m.sheet_no
                            , false
                            , pageIndex
                            , pageSize
                            , out total
                        );
                        ret = Convert2SheetNoDTO(result);
                        break;
                    }
                // Unknown sheet type: empty list, total 0.
                default:
                    total = 0;
                    break;
            }
            return ret;
        }

        public override void CreatePosPrintContent(EVMETOR.ESHOP5.Application.Core.PosPrintDTO printDto, MBMasterDTO master, List<MBDetailDTO> details)
        {
            StringBuilder strHtml = new StringBuilder();
            strHtml.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            strHtml.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + WebUtility.HtmlEncode(printDto.title) + "</td></tr>");
            // nowrap with overflow hidden clips the dashed rule to the slip width instead of
            // wrapping it onto a second line.
            strHtml.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no, and item_no and item_name below, must be non-null because they are trimmed
            // before encoding.
            strHtml.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            // A missing approval time prints as an empty field.
            strHtml.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : WebUtility.HtmlEncode(master.work_date.ToString())) + "</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\">");
            strHtml.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            strHtml.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal allqty = 0m;
            foreach (var d in details)
            {
                // The item number stands on its own full-width row with the name and quantity on
                // the next, matching the two-part header.
                strHtml.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(d.item_no.Trim()) + "/</td></tr>");
                strHtml.Append("<tr><td>" + WebUtility.HtmlEncode(d.item_name.Trim()) + "</td><td align=\"right\">" +
                    Math.Round(Convert.ToDecimal(d.real_qty), 2).ToString().Trim() + "</td></tr>");
                // Each quantity is rounded to 2 places before it is added, so the total equals the
                // sum of the printed lines. For example, two lines of 1.004 print as 1.00 each and
                // total 2.00, not 2.01.
                allqty = allqty + Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }
            strHtml.Append("</table>");
            strHtml.Append("</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            strHtml.Append("<tr><td>合计:</td><td align=\"right\">" + allqty.ToString() + "&nbsp;</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            // The 50px rows leave blank space for handwritten signatures.
            strHtml.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            strHtml.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            strHtml.Append("</table>");
            // The slip is handed back through printDto.content, not a return value.
            printDto.content = strHtml.ToString();
        }
        #endregion
    }
}
