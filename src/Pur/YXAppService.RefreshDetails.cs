/*
 * Builds purchase-detail rows from item master data and recomputes their derived amounts. The two
 * Convert2TDetailDTO overloads copy item fields into new rows whose quantities and amounts start
 * at zero; the single-item overload also resolves brand and class names through the repository.
 * The Refresh methods recompute large quantity, line amount, sale total and tax from the
 * quantities, prices, spec and tax rate. The import variants first reset price, optionally fill
 * quantities and price from a mapped DataRow, and only then recompute, so the derived values
 * reflect the imported figures.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class YXAppService
    {
        /// <summary>
        /// Maps a whole item query into detail rows inside the Select projection; ToList runs the
        /// query and materializes the list.
        /// </summary>
        protected override List<YXDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var list = items.Select(item => new YXDetailDTO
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
                large_qty = 0,
                real_qty = 0,
                send_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                combine_sta = item.combine_sta,
                package_ratio = item.package_ratio,
                purchase_spec = item.purchase_spec
            }).ToList();

            return list;
        }

        /// <summary>
        /// Maps a single item the same way, but also sets stock_type and looks up the display names
        /// for brand and class.
        /// </summary>
        protected override YXDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            var d = new YXDetailDTO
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
                stock_type = item.stock_type,
                large_qty = 0,
                real_qty = 0,
                send_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name,
                combine_sta = item.combine_sta,
                package_ratio = item.package_ratio,
                purchase_spec = item.purchase_spec
            };

            // The null-conditional leaves the name null when no brand row matches; each of these
            // two lookups is a separate repository query per call.
            d.item_brandname = this.Repository.t_bd_item_brand
                .FirstOrDefault(p => p.item_brand == item.item_brand)?.item_brandname;

            d.item_clsname = this.Repository.t_bd_item_cls
                .FirstOrDefault(p => p.item_clsno == item.item_clsno)?.item_clsname;

            return d;
        }
        /// <summary>
        /// Recompute these after any change to quantity, price, spec or tax, because the stored
        /// amounts are not updated automatically.
        /// </summary>
        protected override void RefreshScanDetailDTO(YXDetailDTO d)
        {

            // A null spec counts as 1; for example real_qty 24 with spec 12 gives large_qty 2.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Sale total covers both real and sent quantity: sale_price 8, real_qty 24, send_qty 2
            // gives 8 × 26 = 208.
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            // Extracts the tax already contained in sub_amt: with price 5, real_qty 24 and tax
            // 0.13, sub_amt is 120 and tax_amt is 120 × 0.13 / 1.13 ≈ 13.81.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
        }
        /// <summary>
        /// Applies the same formulas as the scan refresh, to an item row instead of a detail row.
        /// </summary>
        protected override void RefreshItemDTO(YXItemDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
        }


        protected override void RefreshImportDetailDTO(YXDetailDTO d)
        {
            // Price is forced to zero before recomputing, so sub_amt and tax_amt come out as zero,
            // while sale_total still uses sale_price.
            d.price = 0;
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
        }
        /// <summary>
        /// Reads the mapped columns of one import row into the detail; price stays zero unless some
        /// map targets "price".
        /// </summary>
        protected override void RefreshImportDetailDTO(YXDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            d.price = 0;
            // Maps are applied in list order, so a later map with the same dest overwrites an
            // earlier one.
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
                    // Maps to any other destination are ignored.
                    default:
                        break;
                }
            }
            // The derived values are computed only after every mapped column is read, so they use
            // the imported quantities and price.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * (d.real_qty.GetValueOrDefault(0) + d.send_qty.GetValueOrDefault(0));
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
        }


    }
}
