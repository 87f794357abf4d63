/*
 * Part of TYAppService that turns queried item rows into detail DTOs and recomputes each line's
 * derived quantities and money values whenever a scanned, imported or item line changes. Every
 * refresh method derives the case count, purchase amount, sale amount, the tax contained in that
 * amount and the margin rate from real_qty, spec, price, sale_price and tax, in the same order.
 * The import overload first copies mapped DataRow columns onto the DTO and then does the same
 * calculation.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class TYAppService
    {
        /// <summary>
        /// Price comes from scheme_price, spec and tax from the purchase fields, and cost_price
        /// from avg_cost; quantities and totals start at zero so that a later refresh fills them
        /// in.
        /// </summary>
        protected override List<TYDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var ds = items.Select(
                item => new TYDetailDTO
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
                    price = item.scheme_price,
                    cost_price=item.avg_cost,
                    sub_amt = 0,
                    sale_total = 0,
                    tax_amt = 0,
                    memo = "",
                });

            // The Select is deferred, so the query runs and the DTOs are created only at this
            // call.
            return ds.ToList();
        }


        protected override void RefreshScanDetailDTO(TYDetailDTO d)
        {
            // Case count: 24 units at spec 12 give 2. A null or zero spec falls back to 1; sub_amt
            // and sale_total must be set before tax_amt and avg_rate, which read them.
            d.large_qty=d.real_qty.GetValueOrDefault(0)/(d.spec.GetValueOrDefault(1)==0?1:d.spec.GetValueOrDefault(1));
            d.sub_amt = d.price.GetValueOrDefault(0)*d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0)*d.real_qty.GetValueOrDefault(0);
            // Tax is taken out of a tax-inclusive amount: a sub_amt of 113 at tax 0.13 gives
            // 113*0.13/1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0)*d.tax.GetValueOrDefault(0)/(1+d.tax.GetValueOrDefault(0));
            decimal st=d.sale_total.GetValueOrDefault(0);
            // Margin as a share of the sale total: a sale total of 200 and a sub_amt of 150 give
            // 0.25. A zero sale total divides by 1 instead, so the rate becomes the negated
            // sub_amt rather than throwing.
            d.avg_rate = (st-d.sub_amt.GetValueOrDefault(0))/(st==0?1:st);
        }

        /// <summary>
        /// Item lines use the same five derivations, in the same order, as detail lines.
        /// </summary>
        protected override void RefreshItemDTO(TYItemDTO d)
        {
            // A null or zero spec divides by 1, so real_qty passes through unchanged.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(1) == 0 ? 1 : d.spec.GetValueOrDefault(1));
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal st = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (st - d.sub_amt.GetValueOrDefault(0)) / (st == 0 ? 1 : st);
        }

        /// <summary>
        /// For an imported line whose inputs are already set, this repeats the scan calculation
        /// unchanged.
        /// </summary>
        protected override void RefreshImportDetailDTO(TYDetailDTO d)
        {
            d.large_qty=d.real_qty.GetValueOrDefault(0)/(d.spec.GetValueOrDefault(1)==0?1:d.spec.GetValueOrDefault(1));
            d.sub_amt = d.price.GetValueOrDefault(0)*d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0)*d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0)*d.tax.GetValueOrDefault(0)/(1+d.tax.GetValueOrDefault(0));
            decimal st=d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (st-d.sub_amt.GetValueOrDefault(0))/(st==0?1:st);
        }

        protected override void RefreshImportDetailDTO(TYDetailDTO d,List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var map in columnMaps)
            {
                // Only these five destination names are copied, and any other dest is skipped; if
                // two maps share a dest, the later one wins.
                switch (map.dest)
                {
                    case "real_qty": d.real_qty = importData[map.source].TryDec(); break;
                    case "price": d.price = importData[map.source].TryDec(); break;
                    case "item_barcode": d.item_barcode = importData[map.source].TryStr(); break;
                    case "produce_date": d.produce_date = importData[map.source].TryDateTime(); break;
                    case "valid_date": d.valid_date = importData[map.source].TryDateTime(); break;
                }
            }
            // This runs after the loop so the imported real_qty and price feed the totals, while
            // spec, sale_price and tax keep their earlier values.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(1) == 0 ? 1 : d.spec.GetValueOrDefault(1));
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            decimal st = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (st - d.sub_amt.GetValueOrDefault(0)) / (st == 0 ? 1 : st);
        }
    }
}
