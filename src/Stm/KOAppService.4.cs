using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quartz.Impl;
using Quartz;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using System.Web;
using EVMETOR.ESHOP5.Domain.Core;
using System.Linq.Expressions;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using EVMETOR.Common;
using EvmetorPayCore;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.PublicComponent.Interface;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class KOAppService : BaseBusinessAppService<KOMasterDTO, KODetailDTO,KOOrderDTO, KOItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Fills one item's prices from its stock's price rows. Nothing changes when no type "3"
        /// price row exists.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            var priceLst = getItemPriceBase(new List<string>() {item.item_no }, stockNo, "3");
            var salePriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            var costPriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "3");
            // Only the type "3" list is checked. The sale lookup and the primary-market cost
            // lookup use First, so either one throws InvalidOperationException when its row is
            // missing.
            if (priceLst.Any()) {
                item.price=priceLst.First().price;
                item.sale_price = salePriceLst.First().price;
                // The cost comes from the primary market's row, while price takes the first type
                // "3" row of any market.
                item.cost_price = costPriceLst.First(p => p.market_no == bm_market_list.Get().primary_market).price;
                // Amounts are reset to zero here, not computed from a quantity.
                item.cost_amt = 0;
                item.sale_amt = 0;
            }
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// Every item needs a row in both price lists, or First throws. Duplicate item numbers all
        /// get the same price.
        /// </summary>
        public override void CompletePriceInfo(List<KODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNoList = items.Select(p => p.item_no).ToList();
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            var priceLst = getItemPriceBase(itemNoList, stockNo, "3");
            var salePriceLst = getItemPriceBase(itemNoList, stockNo, "2");

            items.ForEach(p =>
            {
                p.price = priceLst.First(t => t.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(t => t.item_no == p.item_no).price;
                // Amounts are rounded to two decimals through "f2" text. For example, 2.499 × 3 =
                // 7.497 is stored as 7.50.
                p.price_amt = Convert.ToDecimal((p.price * p.qty).ToString("f2"));
                p.sale_amt = Convert.ToDecimal((p.sale_price * p.qty).ToString("f2"));
            });
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        public override bool ImportChoose
        {
            get
            {
                return true;
            }
        }
        #region    Private Func
        /// <summary>
        /// An empty list adds no filter. Scan, select and import all share it.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var expressions = new List<Expression<Func<InnerItemInfo, bool>>>();
            return expressions;
        }
        #endregion

        /// <summary>
        /// "AP" pages t_im_sheet_master and "PI" pages t_pm_sheet_master, both ordered by sheet_no.
        /// Any other type gives an empty list with total 0.
        /// </summary>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            var result = new List<object>();
            switch (sheetType)
            {
                case "AP":
                    var masterWhere = new List<Expression<Func<t_im_sheet_master, bool>>>()
                    {
                        m => m.trans_no == sheetType
                    };
                    // A blank query adds no sheet-number filter. A null query throws on Trim.
                    if (!string.IsNullOrEmpty(query.Trim()))
                        masterWhere.Add(m => m.sheet_no.Contains(query.Trim()));
                    // Only approved sheets whose order_status is "0", "1", "3" or null are listed.
                    masterWhere.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                    IQueryable<t_im_sheet_master> queryMaster = this.Repository.Query<t_im_sheet_master, string>(
                        masterWhere,
                        m => m.sheet_no, false, pageIndex, pageSize, out total);
                    result = Convert2SheetNoDTO(queryMaster);
                    break;
                case "PI":
                    var pMasterWhere = new List<Expression<Func<t_pm_sheet_master, bool>>>()
                    {
                        m => m.trans_no == sheetType
                    };
                    if (!string.IsNullOrEmpty(query.Trim()))
                        pMasterWhere.Add(m => m.sheet_no.Contains(query.Trim()));
                    pMasterWhere.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                    IQueryable<t_pm_sheet_master> pQueryMaster = this.Repository.Query<t_pm_sheet_master, string>(
                        pMasterWhere,
                        m => m.sheet_no, false, pageIndex, pageSize, out total);
                    result = Convert2SheetNoDTO(pQueryMaster);
                    break;
                default:
                    total = 0;
                    break;
                    
            }
            return result;
        }
        /// <summary>
        /// Builds the slip as HTML into printDto.content. Header, item and signature rows span two
        /// columns.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, KOMasterDTO master, List<KODetailDTO> details)
        {
            var sbContent = new StringBuilder();
            sbContent.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sbContent.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            // nowrap with hidden overflow clips the dash line to the slip width instead of
            // wrapping it.
            sbContent.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // Sheet number, branch name, item number and item name are trimmed, so none of them
            // may be null.
            sbContent.Append("<tr><td  colspan=\"2\">No:" + HttpUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sbContent.Append("<tr><td  colspan=\"2\">调出:" + HttpUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // A missing approval time prints as an empty value.
            sbContent.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            sbContent.Append("<tr><td  colspan=\"2\">审核人：" + HttpUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sbContent.Append("<tr><td  colspan=\"2\">制单人：" + HttpUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sbContent.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sbContent.Append("<tr><td  colspan=\"2\">");
            sbContent.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sbContent.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            var totalQty = new Decimal();
            foreach (var item in details)
            {
                // The item number sits on its own full-width row. The name and quantity follow on
                // the next row, matching the "货号/品名" heading.
                sbContent.Append("<tr><td colspan=\"2\">" + HttpUtility.HtmlEncode(item.item_no.Trim()) + "/</td></tr>");
                sbContent.Append("<tr><td>" + HttpUtility.HtmlEncode(item.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(item.real_qty), 2).ToString().Trim() + "</td></tr>");
                // The total adds the rounded line quantities so it matches what is printed. For
                // example, 1.004 + 1.004 prints 1.00 twice and totals 2.00, not 2.01.
                totalQty += Math.Round(Convert.ToDecimal(item.real_qty), 2);
            }
            sbContent.Append("</table>");
            sbContent.Append("</td></tr>");
            sbContent.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sbContent.Append("<tr><td>合计:</td><td align=\"right\">" + totalQty.ToString() + "&nbsp;</td></tr>");
            sbContent.Append("<tr><td  colspan=\"2\">备注：" + HttpUtility.HtmlEncode(master.memo) + "</td></tr>");
            // The 50px rows leave room for handwritten signatures.
            sbContent.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sbContent.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sbContent.Append("</table>");
            printDto.content = sbContent.ToString();
        }
    }
}
