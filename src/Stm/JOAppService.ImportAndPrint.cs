/*
 * Supplies the import and print behaviour for this service. It turns import choosing on and adds
 * no extra filter to import data. It narrows importable items to stocked, non-combined ones whose
 * sale_flag is not "2", and lists selectable source sheet numbers for the "AP" and "PI" sheet
 * types. It also renders a loss-report receipt as HTML. The sheet lookup and item filter hand
 * queries or lists back to the caller, while the print method writes its markup into
 * printDto.content instead of returning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService
    {
        /// <summary>
        /// Returns true on every call, so import choosing is reported as enabled for this service.
        /// </summary>
        public override bool ImportChoose
        {
            get
            {
                return true;
            }
        }
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// The list is created and returned empty, so import data queries get no added conditions
        /// from here.
        /// </summary>
        private List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> whereList = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            return whereList;
        }

        /// <summary>
        /// Builds a filter list for the sheet master table that matches sheetType, then fetches one
        /// page ordered by sheet_no through Repository.Query, which also sets total. An unknown
        /// sheetType returns an empty list with total 0. For example, sheetType "PI" with query "
        /// 12 " yields PI sheets whose number contains "12" and that pass the status filter.
        /// </summary>
        public override List<Object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<Object> listResult = new List<object>();
            switch (sheetType)
            {
                case "AP":
                    List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, bool>>> whereList = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, bool>>>();
                    // The sheetType string doubles as the trans_no value, so "AP" matches only
                    // rows whose trans_no is "AP".
                    whereList.Add(m => m.trans_no == sheetType);
                    // A null, empty or blank query adds no number filter.
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        whereList.Add(m => m.sheet_no.Contains(query.Trim()));
                    }

                    //过滤审核中不能选择的情况
                    whereList.Add(m => m.approve_flag == "1" &&
                                       (m.order_status == "0" || //审核未通过-0
                                        m.order_status == "1" || //审核中-1
                                        m.order_status == "3" || //驳回
                                        m.order_status == null//null
                                        )
                        );

                    var list = Repository.Query<t_im_sheet_master, string>(whereList, m => m.sheet_no, false, pageIndex, pageSize, out total);
                    // The paged rows go through Convert2SheetNoDTO before being returned, and the
                    // PI branch does the same with its own rows.
                    listResult = Convert2SheetNoDTO(list);
                    break;
                case "PI":
                    List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, bool>>> pwhereList = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, bool>>>();
                    pwhereList.Add(m => m.trans_no == sheetType);
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        pwhereList.Add(m => m.sheet_no.Contains(query.Trim()));
                    }

                    //过滤审核中不能选择的情况
                    pwhereList.Add(m => m.approve_flag == "1" &&
                                       (m.order_status == "0" || //审核未通过-0
                                        m.order_status == "1" || //审核中-1
                                        m.order_status == "3" || //驳回
                                        m.order_status == null//null
                                        )
                        );
                    var pList = Repository.Query<t_pm_sheet_master, string>(pwhereList, m => m.sheet_no, false, pageIndex, pageSize, out total);
                    listResult = Convert2SheetNoDTO(pList);
                    break;
                default:
                    // The out parameter must be assigned on every path, so the fallback sets it to
                    // 0.
                    total = 0;
                    break;
            }

            return listResult;
        }

        /// <summary>
        /// Builds the receipt as nested HTML tables in one StringBuilder and stores the markup in
        /// printDto.content. Text taken from the master and details is HTML-encoded, but the size
        /// values from printDto are inserted as they are. Those values must therefore carry their
        /// own CSS units, such as "300px".
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, JOMasterDTO master, List<JODetailDTO> details)
        {
            var sb = new StringBuilder();
            //数量合计
            decimal totalqty = 0;

            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth +
                      ";font-size:" + printDto.fontSize +
                      ";\" cellpadding=\"0\" cellspacing=\"0\">");

            //1.标题
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">报损单</td></tr>");
            //分割线
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-------------------------------------------------</td></tr>");
            //单据号
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            //调出机构
            sb.Append("<tr><td  colspan=\"2\">调出:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // A missing work_date prints nothing after the label instead of a date.
            var work_date = (master.work_date == null ? "" : ((DateTime)master.work_date).ToString("yyyy-MM-dd"));
            //审核时间
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + work_date + "</td></tr>");
            //审核人
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            //制单人
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            //分割线
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-------------------------------------------------</td></tr>");
            //商品明细
            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize +
                      ";\" cellpadding=\"0\" cellspacing=\"0\">");
            //商品内容表头
            sb.Append(
                "<tr><td style=\"width:70%\">货号/品名</td><td style=\"width:30%\" align=\"right\">数量</td></tr>");
            foreach (var detail in details)
            {
                // item_no is trimmed, so it must not be null. item_name is only encoded, and a
                // null name leaves nothing after the slash.
                sb.Append("<tr><td>" + WebUtility.HtmlEncode(detail.item_no.Trim()) +
                          "/" + WebUtility.HtmlEncode(detail.item_name) +
                          "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim() +
                          "</td></tr>");
                // The total adds each quantity after the same two-place rounding used on its line,
                // so the printed total equals the sum of the printed lines. Math.Round rounds
                // halves to even here, so 1.235 becomes 1.24 and 1.245 also becomes 1.24.
                totalqty += (Math.Round(Convert.ToDecimal(detail.real_qty), 2));
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");
            //分割线
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-------------------------------------------------</td></tr>");
            //合计
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + totalqty + "&nbsp;</td></tr>");
            //备注
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");

            // Two blank rows, each 50px high, leave room for handwritten signatures at the foot of
            // the receipt.
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// The two Where calls are chained on the queryable, so an item passes only if item_stock
        /// is "1", combine_sta is not "1" and sale_flag is not "2".
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            items = items.Where(e => e.item_stock == "1" && e.combine_sta != "1" );
            items = items.Where(e => e.sale_flag != "2");
            return items;
        }
    }
}
