/*
 * Builds and refreshes the data for a 要货单 (stock request) document by overriding hooks of a base
 * service. GetValidItems narrows the candidate items, and Convert2ItemDTO and Convert2TDetailDTO
 * copy an item into an item DTO or a detail DTO, adding class and supplier names looked up in
 * repository tables. The Refresh methods recompute large-unit quantity, amount, sale total, tax
 * and rate from price, quantities and tax on the DTO. The import overload of
 * RefreshImportDetailDTO first copies mapped DataRow columns onto the detail and then recomputes.
 * CreatePosPrintContent renders a master and its details into an HTML table stored on the print
 * DTO, and CreateDetailDTOOrderBy supplies sort keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;


namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 
    /// </summary>
    public partial class DYAppService

    {
        /// <summary>
        /// 从输入信息中过滤出合法的集合
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Only items that manage stock (item_stock "1") or are combine items (combine_sta "1"),
            // with sale_flag other than "2", are kept. Empty input gives an empty list.
            var outItmes =
                items.Where(
                    e =>
                        (e.sale_flag != "2")
                        && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return outItmes;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, DYMasterDTO master,
            List<DYDetailDTO> details)
        {
            // Builds one outer table whose width and font size come from printDto. The detail
            // lines go in a nested table at 97% width inside a single two-column row. Most text
            // fields are HTML-encoded before they are inserted.
            var sb = new StringBuilder();
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" +
                      printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">要货单</td></tr>");

            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">" +
                      "-----------------------------------------" + "</td></tr>");


            // sheet_no, branch_name and d_branch_name are trimmed before encoding, so these three
            // must not be null. Later fields such as confirm_manName, oper_name and memo are
            // encoded without a Trim.
            sb.Append("<tr><td  colspan=\"2\">" + "No：" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">" + "要货分店：" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">" + "发货分店：" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // A null work_date prints as empty text. Otherwise the value is formatted with its
            // default ToString, which follows the current culture.
            sb.Append("<tr><td  colspan=\"2\">" + "审核时间：" + (master.work_date == null ? "" : master.work_date.ToString())  + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">" + "审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">" + "制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">" +
                      "-----------------------------------------" + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize +
                      ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            // The total adds the same 2-decimal rounded quantities that are printed, so the total
            // matches the printed lines. For example, quantities 2.456 and 1.004 print as 2.46 and
            // 1.00 and give a total of 3.46. Because real_qty is nullable, a null quantity
            // converts to 0.
            decimal total = 0;
            foreach (var d in details)
            {
                // Each detail takes two rows: the item number followed by "/" across both columns,
                // then the name with the quantity right-aligned.
                sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(d.item_no.Trim()) + "/" + "</td></tr>");
                sb.Append("<tr><td>" + WebUtility.HtmlEncode(d.item_name.Trim()) + "</td><td align=\"right\">" +
                          Math.Round(Convert.ToDecimal(d.real_qty), 2).ToString().Trim() + "</td></tr>");
                total += Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");

            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">" +
                      "-----------------------------------------" + "</td></tr>");
            // The total is printed with the default decimal formatting, with a non-breaking space
            // after it to keep it off the right edge.
            sb.Append("<tr><td>" + "合计" + ":" + "</td><td align=\"right\">" + total + "&nbsp;" + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\">" + "备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            // The two 50px rows leave blank space for handwritten signatures of the picker and the
            // receiver.
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">" + "取货人签名：" + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">" + "收货人签名：" + "</td></tr>");

            sb.Append("</table>");

            // The HTML is handed back through printDto.content rather than returned, so the caller
            // reads it from the DTO after this call.
            printDto.content = sb.ToString();

        }



        /// <summary>
        /// 将order创建成一个特定方向的委托
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        protected override Func<DYDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // The base delegate is the default, so any key not listed below keeps the base
            // behaviour. The listed keys replace it with a selector on the matching DYDetailDTO
            // field.
            var orderBy = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "item_clsname":
                    orderBy = (e) => e.item_clsname;
                    break;
                case "item_clsno":
                    orderBy = (e) => e.item_clsno;
                    break;
                case "main_supcust":
                    orderBy = (e) => e.main_supcust;
                    break;
                case "main_supcustname":
                    orderBy = (e) => e.main_supcustname;
                    break;
                case "sale_price":
                    orderBy = (e) => e.sale_price;
                    break;
                case "sale_total":
                    orderBy = (e) => e.sale_total;
                    break;
                case "my_stock":
                    orderBy = (e) => e.my_stock;
                    break;
                case "other_stock":
                    orderBy = (e) => e.other_stock;
                    break;

                case "place_no":
                    orderBy = (e) => e.place_no;
                    break;
                case "place_name":
                    orderBy = (e) => e.place_name;
                    break;
            }
            return orderBy;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected override DYItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Most fields are copied directly from the item. spec and tax come from the
            // purchase_spec and purchase_tax fields, and cost_price comes from avg_cost.
            var resultItem = new DYItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                //编码相关的还是要获取的                
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                stock_qty = item.stock_qty,
                item_clsno = item.item_clsno,
                main_supcust = item.main_supcust,
                box_conn_qty = item.box_conn_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };

            // package_ratio is read from the first t_bd_item_info row with the same item_no, not
            // from the input item. If no row exists, FirstOrDefault gives null and reading
            // package_ratio throws, so the item must be present in that table.
            resultItem.package_ratio =
                Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == resultItem.item_no).package_ratio;
            // Only supplier rows flagged "S" match. When there is no match, the supplier name and
            // the class name below fall back to an empty string rather than null.
            var main_supcust = Repository.t_bd_supcust_info.FirstOrDefault(e => e.supcust_flag == "S" && e.supcust_no == resultItem.main_supcust);
            resultItem.main_supcustname = main_supcust == null ? "" : main_supcust.sup_name;
            var item_cls = Repository.t_bd_item_cls.FirstOrDefault(e => e.item_clsno == resultItem.item_clsno);
            resultItem.item_clsname = item_cls == null ? "" : item_cls.item_clsname;

            return resultItem;
        }

        /// <summary>
        /// 将传入的商品信息转化成明细信息,转换成负库存单时要单独处理
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override DYDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            string item_clsname;
            // Class and supplier names are read with a fresh EvmetorRepository here, not the
            // shared Repository.
            var item_cls =
                new EvmetorRepository().t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            // When no class row matches, the name becomes an empty string. The supplier lookup
            // below follows the same rule.
            if (item_cls == null)
            {
                item_clsname = "";
            }
            else
            {
                item_clsname = item_cls.item_clsname;
            }

            string main_supcustname;
            var main_supcust =
                new EvmetorRepository().t_bd_supcust_info.FirstOrDefault(
                    t => t.supcust_flag == "S" && t.supcust_no == item.main_supcust);
            if (main_supcust == null)
            {
                main_supcustname = "";
            }
            else
            {
                main_supcustname = main_supcust.sup_name;
            }

            // All quantities and amounts start at zero and memo starts empty. The Refresh methods
            // fill in the derived amounts once quantities are set. Unlike Convert2ItemDTO,
            // package_ratio is taken straight from the input item here.
            var result = new DYDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                //编码相关的还是要获取的
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                product_area = item.product_area,
                large_qty = 0,
                real_qty = 0,
                send_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                package_ratio = item.package_ratio,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                item_clsname = item_clsname,
                main_supcustname = main_supcustname,
                item_clsno = item.item_clsno,
                main_supcust = item.main_supcust,
                box_conn_qty = item.box_conn_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };

            return result;
        }



        /// <summary>
        /// 
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshScanDetailDTO(DYDetailDTO d)
        {

            // This gives the quantity in large units. For example, real_qty 24 with spec 12 gives
            // 2. A null or zero spec divides by 1.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            // The amount is price times real quantity. A null value on either side counts as 0.
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Sale total prices both the real and the send quantity. For example, sale_price 10,
            // real_qty 12 and send_qty 3 give 150.
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            // The tax is taken out of a tax-inclusive amount. For example, sub_amt 113 with tax
            // 0.13 gives 113 × 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal tmpRate = d.sale_total.GetValueOrDefault(0);
            // avg_rate is the margin as a share of sale total. For example, sale_total 150 and
            // sub_amt 120 give 0.2. A zero sale total divides by 1, so the rate becomes the
            // negative of sub_amt.
            d.avg_rate = (tmpRate - d.sub_amt.GetValueOrDefault(0)) / (tmpRate == 0 ? 1 : tmpRate);
        }

        /// <summary>
        /// Uses the same formulas as RefreshScanDetailDTO, applied to an item DTO. The two methods
        /// have to be changed together to keep item and detail figures in line.
        /// </summary>
        protected override void RefreshItemDTO(DYItemDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal tmpRate = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (tmpRate - d.sub_amt.GetValueOrDefault(0)) / (tmpRate == 0 ? 1 : tmpRate);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshImportDetailDTO(DYDetailDTO d)
        {
            // Import refresh differs from scan refresh only here. A box_conn_qty of "0" forces
            // large_qty to 0 instead of dividing by spec.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal tmpRate = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (tmpRate - d.sub_amt.GetValueOrDefault(0)) / (tmpRate == 0 ? 1 : tmpRate);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="d"></param>
        /// <param name="columnMaps"></param>
        /// <param name="importData"></param>
        protected override void RefreshImportDetailDTO(DYDetailDTO d, List<ImportColumnMap> columnMaps, System.Data.DataRow importData)
        {
            // Only the six destination names below are copied. Mappings to any other dest are
            // ignored. If two mappings share a dest, the later one in the list wins.
            foreach (var columnMap in columnMaps)
            {
                switch (columnMap.dest)
                {
                    case "send_qty":
                        d.send_qty = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[columnMap.source]);
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[columnMap.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[columnMap.source]);
                        break;
                }
            }
            // The recomputation runs after the copy, so it uses the quantities and price just
            // imported. The steps repeat the single-argument RefreshImportDetailDTO, including the
            // "0" box rule.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal tmpRate = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (tmpRate - d.sub_amt.GetValueOrDefault(0)) / (tmpRate == 0 ? 1 : tmpRate);
        }
    }
}
