/*
 * Builds and recalculates the detail rows of this document type. Convert2TDetailDTO turns queried
 * item records into detail DTOs with every quantity and amount set to zero. The Refresh methods
 * then recompute the derived fields (box count, purchase amount, sale total, tax, and the rate
 * between sale and purchase value) from real_qty, price, spec, tax and sale_price. They cover
 * scanned rows, item rows and imported rows, so those inputs must be set before a refresh is
 * called. The import overload first copies mapped spreadsheet columns into the row and then
 * applies the same formulas.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX {
    /// <summary>
    /// 货品调拨入库(仓库内部)流水单
    /// </summary>
    public partial class DIAppService

    {
        /// <summary>
        /// Purchase spec and tax become the row's spec and tax, and average cost becomes
        /// cost_price. Quantities, amounts and memo start empty until a Refresh method fills them.
        /// </summary>
        protected override List<DIDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items) {
            return items.Select(item => new DIDetailDTO() {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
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
                item_clsname = item.item_clsname,
                item_brandname = item.item_brandname,
                large_qty = 0M,
                real_qty = 0M,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0M,
                sale_total = 0M,
                tax_amt = 0M,
                memo = "",
                box_conn_qty = item.box_conn_qty
            }).ToList();
        }
        protected override void RefreshScanDetailDTO(DIDetailDTO d) {
            // A missing or zero spec divides by 1, so real_qty 24 with spec 12 gives 2 boxes,
            // while spec 0 gives 24.
            d.large_qty = d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            // Tax is taken as already included in the amount: sub_amt 113 at tax 0.13 gives 113 ×
            // 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            var sale_total = d.sale_total.GetValueOrDefault();
            // With sale_total 150 and sub_amt 120 this gives 0.2. When sale_total is 0 the divisor
            // becomes 1, so the result is the negated sub_amt.
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault()) / (sale_total == 0 ? 1 : sale_total);
        }
        /// <summary>
        /// Uses the same formulas as the scan refresh, applied to an item DTO.
        /// </summary>
        protected override void RefreshItemDTO(DIItemDTO d) {
            d.large_qty = d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            var sale_total = d.sale_total.GetValueOrDefault();
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault()) / (sale_total == 0 ? 1 : sale_total);
        }

        protected override void RefreshImportDetailDTO(DIDetailDTO d) {

            // For imported rows, a box_conn_qty of the string "0" forces large_qty to 0 instead of
            // dividing by spec. The scan refresh makes no such check.
            if (d.box_conn_qty == "0") {
                d.large_qty = 0M;
            } else {
                d.large_qty = d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            var sale_total = d.sale_total.GetValueOrDefault();
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault()) / (sale_total == 0 ? 1 : sale_total);
        }
        /// <summary>
        /// Only the destinations real_qty, price, item_barcode, produce_date and valid_date are
        /// copied. Other map entries are ignored, and a later entry for the same destination
        /// overwrites an earlier one.
        /// </summary>
        protected override void RefreshImportDetailDTO(DIDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData) {
            foreach (var map in columnMaps) {
                switch (map.dest) {
                    case "real_qty":
                        d.real_qty = importData[map.source].TryDec();
                        // A negative parsed quantity is clamped to 0. A null quantity fails the
                        // comparison, stays null, and counts as 0 in the sums below.
                        if (d.real_qty < 0) {
                            d.real_qty = 0;
                        }
                        break;
                    case "price":
                        d.price = importData[map.source].TryDec();
                        break;
                    case "item_barcode":
                        d.item_barcode = importData[map.source].TryStr();
                        break;
                    case "produce_date":
                        d.produce_date = importData[map.source].TryDateTime();
                        break;
                    case "valid_date":
                        d.valid_date = importData[map.source].TryDateTime();
                        break;
                }
            }

            // Derived fields are recomputed only after all mapped columns are applied, so imported
            // quantity and price feed into them.
            if (d.box_conn_qty == "0") {
                d.large_qty = 0M;
            } else {
                d.large_qty = d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            var sale_total = d.sale_total.GetValueOrDefault();
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault()) / (sale_total == 0 ? 1 : sale_total);
        }
    }
}
