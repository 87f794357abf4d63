/*
 * Builds detail rows for a sheet and keeps their derived figures in step with the quantity and
 * prices they carry. Convert2TDetailDTO turns item records into detail DTOs with every quantity
 * and amount set to zero. The refresh methods then recompute large_qty, sub_amt, sale_total,
 * tax_amt and avg_rate from real_qty, price, sale_price, spec and tax. The import overload first
 * copies mapped columns from a DataRow and then runs the same arithmetic. GetDetails checks the
 * paging arguments, loads a page of inner details and converts them for a branch.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class MDAppService
    {
        /// <summary>
        /// The Select is part of the IQueryable and runs when ToList executes it. The purchase spec
        /// and tax feed spec and tax, and avg_cost feeds cost_price. Quantities and amounts start
        /// at zero until a refresh method recomputes them.
        /// </summary>
        protected override List<MDDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var details = items.Select(item => new MDDetailDTO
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
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = ""
            }).ToList();
            return details;

        }


        protected override void RefreshScanDetailDTO(MDDetailDTO d)
        {
            // A spec of null or zero is replaced by 1, so there is no division by zero. For
            // example, real_qty 24 with spec 12 gives large_qty 2, and with no spec large_qty
            // equals real_qty.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Tax is taken out of a tax-inclusive amount. For example, sub_amt 113 at tax 0.13
            // gives 113 × 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var sale_total = d.sale_total.GetValueOrDefault(0);
            // Margin as a share of the sale value. For example, sale_total 200 and sub_amt 150
            // give 0.25. A zero sale_total divides by 1, so the result is minus sub_amt.
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault(0)) / (sale_total == 0 ? 1 : sale_total);
        }
        /// <summary>
        /// Uses the same formulas as the detail refreshes, applied to an item DTO, so a change to
        /// one copy must be made to all of them.
        /// </summary>
        protected override void RefreshItemDTO(MDItemDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var sale_total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault(0)) / (sale_total == 0 ? 1 : sale_total);
        }
        /// <summary>
        /// Recomputes from whatever real_qty, price and sale_price the row already holds, with no
        /// column mapping.
        /// </summary>
        protected override void RefreshImportDetailDTO(MDDetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var sale_total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault(0)) / (sale_total == 0 ? 1 : sale_total);
        }
        /// <summary>
        /// Mapped values are written first so that the arithmetic below uses the imported quantity
        /// and price.
        /// </summary>
        protected override void RefreshImportDetailDTO(MDDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Maps whose dest is not listed are ignored. If two maps share a dest, the later one
            // wins. A source name that is not a column of the row makes the DataRow indexer throw.
            foreach (var item in columnMaps)
            {
                switch (item.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[item.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[item.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[item.source]);
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[item.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[item.source]);
                        break;
                    default:
                        break;
                }
            }
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var sale_total = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (sale_total - d.sub_amt.GetValueOrDefault(0)) / (sale_total == 0 ? 1 : sale_total);
        }
    }
    public partial class MDAppService
    {
        /// <summary>
        /// A null pageIndex or pageSize passes the checks and goes to GetInnerDetails unchanged,
        /// and total is whatever that call reports.
        /// </summary>
        public List<MDDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            var details = new List<MDDetailDTO>();
            var inneDetails = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var myDetails = GetDetailDTO(inneDetails, branchNo);
            // A null or empty conversion result still leaves an empty list, so callers never
            // receive null.
            if (myDetails != null && myDetails.Any())
            {
                details.AddRange(myDetails);
            }
            return details;
        }
    }
}
