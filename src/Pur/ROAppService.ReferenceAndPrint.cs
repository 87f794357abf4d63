/*
 * Fills the price, stock and price-history fields of a reference-lookup object for one item,
 * reading branch and supplier from query parameters. It also renders a return sheet's master and
 * detail rows either as an HTML table for POS printing or as a byte stream for a Bluetooth
 * printer, and adds extra sort keys for detail rows. Both print methods read the system setting
 * "purchase_kcsl"; when it is "1", a stock-quantity column is added. Both print methods total each
 * line's quantity after rounding it to two places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity.Validation;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {

        /// <summary>
        /// Sets obj.price from the branch/supplier valid-price lookup and obj.sale_price from the
        /// base-price lookup called with "2". When a lookup returns no rows, the matching field
        /// keeps the value it already had.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<String, Object> queryParams)
        {

            //读取价格
            var branchNo = queryParams.ContainsKey("branchNo")?Convert.ToString(queryParams["branchNo"]):"";
            var supNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            List<PriceDTO> validPrice = GetValidPrice(branchNo, supNo, new List<string> { obj.item_no });
       
            //取得基础价格价格
            List<PriceDTO> priceBase = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");

            //如果存在，则取第一个
            if (validPrice.Any())
            {
                // Only the first returned row is used, so the order GetValidPrice returns decides
                // which price wins when there are several.
                obj.price = validPrice.First().price;
            }



             //如果存在，则取第一个
            if (priceBase.Any())
            {
                obj.sale_price = priceBase.First().price;
            }
           
        }

        /// <summary>
        /// Replaces obj.stock_qty with the item's quantity in the branch from "branchNo", or with
        /// an empty branch number when that key is absent.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<String, Object> queryParams)
        {    //读取库存
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        public override void UpdateHistoryPriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<String, dynamic> queryParams)
        {
            // These values are dynamic and are converted with ToObject<string>(). The keys are
            // indexed directly, so a missing "itemNo", "branchNo" or "SupcustNo" throws instead of
            // defaulting.
            string Id = queryParams["itemNo"].ToObject<string>();
            string branchNo = queryParams["branchNo"].ToObject<string>();
            string SupcustNo = queryParams["SupcustNo"].ToObject<string>();
            // Passes the literal "PI" as the sheet type together with the supplier and branch.
            obj.HistoryPrice = GetHistoryPrice(Id, "PI", SupcustNo, branchNo);
        }
      
        /// <summary>
        /// 打印格式内容
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, ROMasterDTO master, List<RODetailDTO> details)
        {
            // The setting defaults to "0", and only the exact value "1" turns on the stock column.
            bool isWithStockQty = _sysSrv.GetSystemValByVarId("purchase_kcsl", "0", true) == "1";

            StringBuilder str = new StringBuilder();

            // The outer table has two columns. Its width, font size and title-row height are taken
            // from printDto as given.
            str.Append("<table border=\"0\"   class=\"posprint\"  style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            str.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            str.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // Trim is called on sheet_no, sup_name and branch_name without a null check, so these
            // fields must be set. voucher_no and work_date are instead checked and print empty
            // when null.
            str.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            str.Append("<tr><td  colspan=\"2\">订单号:" + (master.voucher_no == null ? "" : WebUtility.HtmlEncode(master.voucher_no.Trim())) + "</td></tr>");
            str.Append("<tr><td  colspan=\"2\">供应商:" + WebUtility.HtmlEncode(master.sup_name.Trim()) + "</td></tr>");
            str.Append("<tr><td  colspan=\"2\">收货仓库:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            str.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            str.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            str.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            str.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The detail lines go in a nested table inside one cell spanning both outer columns.
            // This lets the detail layout use three columns while the outer table keeps two.
            str.Append("<tr><td  colspan=\"2\">");

            str.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");

            if (!isWithStockQty)
            {
                    // Without stock, the header splits 70/30 into name and quantity. With stock,
                    // it splits 50/20/30.
                    str.Append(@"<tr><td style=""width:70%"">货号/品名</td><td  style=""width:30%"" align=""right"">数量</td></tr>");
                }
                else
                {
                    str.Append(@"<tr><td style=""width:50%"">货号/品名</td><td  style=""width:20%"" align=""right"">数量</td><td  style=""width:30%"" align=""right"">库存数量</td></tr>");
            }
          
            // Each line's quantity is rounded to two places before it is added. For example, 1.234
            // and 2.111 print as 1.23 and 2.11, and the total shows 3.34, which matches the
            // printed figures.
            decimal sumQty = 0;
            foreach (var detail in details)
            {
                if (!isWithStockQty)
                {
                    // Item number and name take a full row of their own, and the quantity goes on
                    // the next row, right-aligned.
                    str.AppendFormat("<tr><td colspan=\"2\">{0}/{1}</td></tr>", WebUtility.HtmlEncode(detail.item_no.Trim()), WebUtility.HtmlEncode(detail.item_name.Trim()));
                    str.Append(@"<tr><td colspan=""2"" align=""right"">" + Convert.ToDecimal(detail.real_qty).Round(2).ToString().Trim() + "</td></tr>");
                }
                else
                {
                    str.AppendFormat("<tr><td colspan=\"3\">{0}/{1}</td></tr>", WebUtility.HtmlEncode(detail.item_no.Trim()), WebUtility.HtmlEncode(detail.item_name.Trim()));
                    // The empty first cell puts the quantity under the second header column and
                    // the stock under the third.
                    str.AppendFormat("<tr><td></td><td colspan=\"1\" align=\"right\">{0}</td><td colspan=\"1\" align=\"right\">{1}</td></tr>", Convert.ToDecimal(detail.real_qty).Round(2).ToString().Trim(), Convert.ToDecimal(detail.stock_qty).Round(2).ToString().Trim());
                }
               
                sumQty += Convert.ToDecimal(detail.real_qty).Round(2);
            }

            str.Append("</table>");

            str.Append("</td></tr>");

            str.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The total row uses the outer table's two plain columns: the label on the left, the
            // sum on the right.
            str.Append("<tr><td>合计:</td><td align=\"right\">" + sumQty.ToString() + "</td></tr>");
            str.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            str.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            str.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            str.Append("</table>");

            // The HTML is handed back through printDto.content, not as a return value.
            printDto.content = str.ToString();
        }




        /// <summary>
        /// 构造蓝牙打印内容
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public override string CreateBluetoothPrintContent(ROMasterDTO master, List<RODetailDTO> details)
        {
            bool isWithStockQty = _sysSrv.GetSystemValByVarId("purchase_kcsl", "0", true) == "1";

            CommonAppService common = new CommonAppService();
            // Supplier visibility is checked using the first four characters of branch_no, so
            // branch_no must have at least four characters or Substring throws.
            bool visible = common.branchIsSupVisible(master.branch_no.Substring(0, 4));
            if (!visible)
            {
                // This changes the master object the caller passed in, so the masked "****"
                // supplier name remains after the call.
                master.sup_name = "****";
            }

            // Every part is turned into bytes by the helper and collected here, then decoded into
            // one string at the end.
            List<byte> bytes = new List<byte>();

            BluetoothPrintHelper bp = new BluetoothPrintHelper();

            bytes.AddRange(bp.GetText("采购退货单\n"));

            StringBuilder str = new StringBuilder();
            str.Append(bp.DashLine);
            str.Append("No:" + master.sheet_no + "\n");
            str.Append("订单号:" + (master.voucher_no == null ? "" : master.voucher_no) + "\n");
            str.Append("供应商:" + master.sup_name + "\n");
            str.Append("收货仓库:" + master.branch_name + "\n");
            str.Append("审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "\n");
            str.Append("审核人:" + master.confirm_manName + "\n");
            str.Append("制单人:" + master.oper_name + "\n");

            // Unlike the stock setting, this one is read through _sysSetSrv. Only the value "1"
            // adds the company name line.
            bool showCompanyName = _sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0", true) == "1";
            if (showCompanyName)
            {
                // The whole t_sys_customer set is loaded, and only the first row's name is used.
                // An empty set prints an empty name.
                var companyName = this.Repository.t_sys_customer.ToList();
                var companyNames = companyName.Count > 0 ? companyName[0].name : "";
                str.Append("公司名称:" + companyNames + "\n");
            }
            str.Append(bp.DashLine);

            bytes.AddRange(bp.GetText(str.ToString()));

            decimal sumRealQty = 0;
            decimal sumSubAmt = 0;

            if (!isWithStockQty)
            {
                bytes.AddRange(bp.GetTwoColumn("货号/品名", "数量\n"));
            }
            else
            {
                // "数量" is padded on the left to 4 characters and "库存数量" to 6, which adds two
                // leading spaces to each header.
                bytes.AddRange(bp.GetTwoColumn("货号/品名", "数量".PadLeft(4, ' ') + "库存数量".PadLeft(6, ' ') + "\n"));
            }

            foreach (var detail in details)
            {
                bytes.AddRange(bp.GetText(detail.item_no + "/" + detail.item_name + "\n"));
                if (!isWithStockQty)
                {
                    // The quantity is always formatted with two decimals, for example 3.5 prints
                    // as "3.50".
                    bytes.AddRange(bp.GetTwoColumn("", Convert.ToDecimal(detail.real_qty).ToString("0.00") + "\n"));
                }
                else
                {
                    // The quantity and the stock are each padded on the left to 8 characters, so
                    // 3.5 prints as "    3.50".
                    bytes.AddRange(bp.GetTwoColumn("", (Convert.ToDecimal(detail.real_qty).ToString("0.00")).PadLeft(8, ' ') + (Convert.ToDecimal(detail.stock_qty).ToString("0.00")).PadLeft(8, ' ') + "\n"));
                }
                sumRealQty += Convert.ToDecimal(detail.real_qty).Round(2);
                // Only the Bluetooth printout also totals line amounts, adding each sub_amt after
                // rounding it to two places.
                sumSubAmt += Convert.ToDecimal(detail.sub_amt).Round(2);
            }

            bytes.AddRange(bp.GetText(bp.DashLine));

            bytes.AddRange(bp.GetTwoColumn("合计:", sumRealQty.ToString() + "\n"));

            bytes.AddRange(bp.GetTwoColumn("金额合计:", sumSubAmt.ToString() + "\n"));
            bytes.AddRange(bp.GetText("备注:" + master.memo + "\n"));

            // The trailing newlines after each signature label leave blank paper for writing by
            // hand.
            bytes.AddRange(bp.GetText("取货人签名:\n\n\n\n"));

            bytes.AddRange(bp.GetText("收货人签名:\n\n\n\n"));

            // The collected bytes are decoded as UTF-8, so the helper's output is expected to be
            // UTF-8 for the text to survive the round trip.
            var strResult = Encoding.UTF8.GetString(bytes.ToArray());
            return strResult;
        }

        #region orderby

        /// <summary>
        /// Begins with the base class mapping and replaces it only for the keys listed here. Any
        /// other key, including unknown ones, keeps whatever the base returned.
        /// </summary>
        protected override Func<RODetailDTO, Object> CreateDetailDTOOrderBy(string order)
        {
            Func<RODetailDTO, Object> orderBy = base.CreateDetailDTOOrderBy(order);

            switch (order)
            {
                case "sale_price": orderBy = o => (o.sale_price); break;
                case "sale_total": orderBy = o => (o.sale_total); break;
                case "send_qty": orderBy = o => (o.send_qty); break;
                case "send_amt": orderBy = o => (o.send_amt); break;
                case "avg_rate": orderBy = o => (o.avg_rate); break;
                case "stock_type": orderBy = o => (o.stock_type); break;
                case "item_barcode": orderBy = o => (o.item_barcode); break;
                case "produce_date": orderBy = o => (o.produce_date); break;
                case "valid_date": orderBy = o => (o.valid_date); break;
                case "po_large_qty": orderBy = o => (o.po_large_qty); break;
                case "po_real_qty": orderBy = o => (o.po_real_qty); break;
                case "po_price": orderBy = o => (o.po_price); break;
                case "po_send_qty": orderBy = o => (o.po_send_qty); break;
                case "valid_days": orderBy = o => (o.valid_days); break;
                case "place_no": orderBy = o => (o.place_no); break;
                case "place_name": orderBy = o => (o.place_name); break;
                case "package_ratio": orderBy = o => (o.package_ratio); break;
            }

            return orderBy;
        }
     
        #endregion
    }
}
