/*
 * Builds purchase-detail DTOs from item data and recomputes their derived figures: large quantity,
 * amount, sale total, included tax and margin rate. Convert2TDetailDTO seeds each row with item
 * prices and with zero quantities and amounts. The Refresh overrides then recalculate the totals
 * from real_qty, price, sale_price, spec and tax for the scan, import and item paths. The import
 * overload that takes a DataRow first copies mapped columns into the row, then runs the same
 * arithmetic on the copied values.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class APAppService
    {

        protected override List<APDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Purchase spec and tax become spec and tax, and average cost becomes cost_price.
            // Quantities and amounts start at zero for the refresh methods to fill in, and ToList
            // runs the query against the provider behind items.
            var DetailDTOs = items.Select(item => new APDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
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
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,

                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                box_conn_qty = item.box_conn_qty,
            }).ToList();

            return DetailDTOs;
        }

        protected override void RefreshScanDetailDTO(APDetailDTO d)
        {
            // Example: real_qty 24 and spec 6 give large_qty 4.
            d.large_qty =d.real_qty/ d.spec;
            d.sub_amt= d.price * d.real_qty;
            d.sale_total = d.sale_price * d.real_qty;
            // Price is treated as tax-inclusive: price 10, real_qty 6 and tax 0.13 give sub_amt 60
            // and tax_amt 60*0.13/1.13, about 6.90.
            d.tax_amt = d.sub_amt * d.tax /( d.tax+1);
            decimal total =  d.sale_total.GetValueOrDefault();
            // This is the margin over the sale total: sale_price 12 gives sale_total 72 and
            // avg_rate (72-60)/72, about 0.167. When sale_total is zero the divisor becomes 1, so
            // avg_rate is the negated sub_amt.
            d.avg_rate = (total - d.sub_amt.GetValueOrDefault()) / (total == 0 ? 1 : total);
        }

        protected override void RefreshImportDetailDTO(APDetailDTO d)
        {
            //换算为0时，大件数量为0，外单的进货单导入，上传为0
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else 
            { 
                d.large_qty = d.real_qty / d.spec; 
            }
             
            // This uses the same amount, tax and margin arithmetic as the scan refresh.
            d.sub_amt = d.price * d.real_qty;
            d.sale_total = d.sale_price * d.real_qty;
            d.tax_amt = d.sub_amt * d.tax / (d.tax + 1);
            decimal total = d.sale_total.GetValueOrDefault();
            d.avg_rate = (total - d.sub_amt.GetValueOrDefault()) / (total == 0 ? 1 : total);
        }
        /// <summary>
        /// The same formulas apply to an APItemDTO, with no zero-conversion case for large_qty.
        /// </summary>
        protected override void RefreshItemDTO(APItemDTO d)
        {
            d.large_qty = d.real_qty / d.spec;
            d.sub_amt = d.price * d.real_qty;
            d.sale_total = d.sale_price * d.real_qty;
            d.tax_amt = d.sub_amt * d.tax / (d.tax + 1);

            decimal total = d.sale_total.GetValueOrDefault();
            d.avg_rate = (total - d.sub_amt.GetValueOrDefault()) / (total == 0 ? 1 : total);
        }

        protected override void RefreshImportDetailDTO(APDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {

            #region columnmaps
            // Each mapping names a source column in importData and a destination field, and
            // destinations not matched below are ignored.
            foreach (var columnMap in columnMaps)
            {
                switch (columnMap.dest)
                {
                    case "real_qty":
                        // This adds to the existing quantity instead of replacing it, so several
                        // columns mapped to real_qty are summed.
                        d.real_qty = d.real_qty.TryDec() + importData[columnMap.source].TryDec();
                        break;
                    case "price":
                        d.price = importData[columnMap.source].TryDec();
                        break;
                    case "item_barcode":
                        // A barcode is kept only for stock_type P, and other rows get an empty
                        // string.
                        d.item_barcode = d.stock_type == "P" ? importData[columnMap.source].TryStr() : string.Empty;
                        break;
                    case "produce_date":
                        d.produce_date = importData[columnMap.source].TryDateTime();
                        break;
                    case "valid_date":
                        d.valid_date = importData[columnMap.source].TryDateTime();
                        break;
                    default:
                        break;
                }

            }
            #endregion
            // This runs after the mapping loop so large quantity and amounts use the imported
            // real_qty and price. A box conversion of "0" keeps large_qty at zero.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = d.real_qty / d.spec;
            }
           
            d.sub_amt = d.price * d.real_qty;
            d.sale_total = d.sale_price * d.real_qty;
            d.tax_amt = d.sub_amt * d.tax / (d.tax + 1);

            decimal total = d.sale_total.GetValueOrDefault();
            d.avg_rate = (total - d.sub_amt.GetValueOrDefault()) / (total == 0 ? 1 : total);

        }


    }
}
