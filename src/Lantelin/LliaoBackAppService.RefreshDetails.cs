/*
 * Builds detail DTOs from item query rows and recomputes the money fields derived from price,
 * quantity and tax on detail and item DTOs. Convert2TDetailDTO projects each row with zero
 * quantities and amounts, so a later refresh must set real_qty before totals mean anything. Both
 * refresh methods treat the subtotal as tax-inclusive when splitting out tax. The item refresh
 * also derives a box count and a margin rate, while the scan and import hooks leave the DTO
 * unchanged.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoBackAppService
    {
        /// <summary>
        /// 转换单品明细DTO
        /// </summary>
        /// <param name="items">单品明细数据</param>
        /// <returns>单品明细DTO集合</returns>
        protected override List<LliaoBackDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The expression form lets the query provider translate the projection. spec and tax
            // come from the purchase fields, valid_price starts equal to price, and cost_price
            // takes avg_cost.
            Expression<Func<DistinctInnerItemInfo, LliaoBackDetailDTO>> selector = (item) => new LliaoBackDetailDTO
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
                price = item.price,
                valid_price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo="",
            };
            // ToList runs the query here, so the returned DTOs no longer depend on the source
            // query.
            return items.Select(selector).ToList();
        }


        /// <summary>
        /// 刷新单品明细DTO
        /// </summary>
        /// <param name="d">单品明细DTO</param>
        /// <param name="bFreshItem">标识是否刷新关联词条</param>
        /// <param name="decFreshAmt">刷新数量</param>
        /// <param name="bFreshWgt">刷新称重标志</param>
        protected override void FreshDeatil(LliaoBackDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // None of the three flag or amount parameters is read; only the DTO's own fields drive
            // the result.
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Tax is split out of a tax-inclusive subtotal: with sub_amt 113 and tax 0.13, tax_amt
            // is 13 and not_tax_amt is 100. A null tax gives zero tax and leaves not_tax_amt equal
            // to sub_amt.
            d.tax_amt = d.sub_amt * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            d.not_tax_amt = d.sub_amt / (d.tax.GetValueOrDefault(0) + 1);


        }

        /// <summary>
        /// 刷新扫描品的属性
        /// </summary>
        /// <param name="d">单品明细DTO</param>
        protected override void RefreshScanDetailDTO(LliaoBackDetailDTO d)
        {
          
        }


        /// <summary>
        /// 刷新商品明细的属性
        /// </summary>
        /// <param name="d">商品明细DTO</param>
        protected override void RefreshItemDTO(LliaoBackItemDTO d)
        {
            // This is a string comparison, so only the exact text "0" zeroes large_qty; any other
            // value, null included, falls to the division.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                // Box count is real_qty / spec, so 24 with spec 12 gives 2. A null or zero spec
                // divides by 1, which makes large_qty equal real_qty.
                decimal spec = d.spec.GetValueOrDefault(1);
                d.large_qty = d.real_qty.GetValueOrDefault(0) / (spec == 0 ? 1 : spec);
            }
            // Uses the same subtotal and tax rule as the detail refresh but sets no not_tax_amt.
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);//小计
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal saleTotal = d.sale_total.GetValueOrDefault(0);
            // Margin over the sale total: sale 120 and subtotal 100 give about 0.1667. A zero sale
            // total divides by 1, giving the negated subtotal.
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        /// <summary>
        /// 刷新导入的商品的属性
        /// </summary>
        /// <param name="d">单品明细DTO</param>
        protected override void RefreshImportDetailDTO(LliaoBackDetailDTO d)
        {
           
        }

    }
}
