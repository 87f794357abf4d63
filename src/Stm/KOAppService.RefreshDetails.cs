/*
 * Builds and recalculates the line rows of a KO document. Convert2TDetailDTO turns item records
 * into detail rows that carry item data, prices and stock but zero quantities and amounts. The
 * refresh methods then work those values out from price, quantity, pack size and tax rate for
 * scanned, imported and item rows. Null numbers count as zero throughout, and each divisor that
 * could be zero is replaced by 1.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class KOAppService
    {       
        #region 生成一览数据（根据租户本身的绝对值进行转换）
        //生成新单
        protected override List<KODetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Select runs on an IQueryable, so the provider turns it into one query, and ToList
            // runs it; quantities and amounts start at zero until a refresh method fills them in.
            var list = items.Select(item => new KODetailDTO
            {
                item_no = item.item_no,                       //商品编码
                item_name = item.item_name,                   //商品名称
                item_subno = item.item_subno,                 //商品副码
                item_supcust = item.item_supcust,             //供应商编码
                item_rem = item.item_rem,                     //商品备注
                item_size = item.item_size,                   //规格

                spec = item.purchase_spec,                    //规格

                tax = item.purchase_tax,                         //进项税           

                unit_no = item.unit_no,                       //单位
                item_price = item.item_price,                 //原价


                pro_code1 = item.pro_code1,                   //属性1
                pro_code2 = item.pro_code2,                   //属性2
                pro_code3 = item.pro_code3,                   //属性3
                pro_code4 = item.pro_code4,                   //属性4
                pro_code5 = item.pro_code5,                   //属性5
                pro_code6 = item.pro_code6,                   //属性6
                pro_code7 = item.pro_code7,                   //属性7
                pro_code8 = item.pro_code8,                   //属性8
                pro_code9 = item.pro_code9,                   //属性9

                large_qty = 0,
                real_qty = 0,

                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,

                cost_amt = 0,                                   //成本金额
                sale_amt = 0,                                   //零售额

                sale_total = 0,

                sub_amt = 0,

                tax_amt = 0,                                     //税额                

                memo = "",                                   //备注

                //下面是生成一览后显示数据需要
                stock_qty = item.stock_qty,
                box_conn_qty = item.box_conn_qty
            }).ToList();
            return list;

        }

        #endregion

        #region  价格或者金额发生变化时刷新一览数据
        /// <summary>
        /// Used when price or amount changes: only sub_amt is recomputed, as price times real_qty,
        /// with a null counted as 0.
        /// </summary>
        protected override void FreshDeatil(KODetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }
        #endregion

        #region 扫商品码刷新一览数据
        protected override void RefreshScanDetailDTO(KODetailDTO d)
        {
            #region 大件数走箱装数为0的不做计算
            // box_conn_qty is a string, so only the exact text "0" skips the calculation; null or
            // an empty string goes to the division branch.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                // Large units are real_qty divided by spec, for example 24 / 12 = 2; a null or
                // zero spec divides by 1, so large_qty then equals real_qty.
                d.large_qty = (d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value));
            }
            #endregion

            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            // Treats sub_amt as tax-inclusive and takes out the tax part: 113 × 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);


            d.cost_amt = d.cost_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.cost_price = d.cost_price.GetValueOrDefault(0);
            d.sale_price = d.sale_price.GetValueOrDefault(0);

            d.sale_amt = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            decimal decSaleAmt = d.sale_total.GetValueOrDefault(0);
            // Margin as a share of the sales total, for example (200 − 150) / 200 = 0.25; a zero
            // total divides by 1 to avoid division by zero.
            d.avg_rate = (decSaleAmt - d.sub_amt.GetValueOrDefault(0)) / (decSaleAmt == 0 ? 1 : decSaleAmt);
        }
        #endregion

        #region  价格或者金额发生变化时刷新一览数据
        /// <summary>
        /// Same recalculation as FreshDeatil, but for KOItemDTO rows.
        /// </summary>
        protected override void FreshItem(KOItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {

            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

        }
        #endregion

        #region 扫商品码刷新一览数据
        /// <summary>
        /// Repeats the scan-row calculation for KOItemDTO, with the margin worked out before the
        /// cost and sale amounts.
        /// </summary>
        protected override void RefreshItemDTO(KOItemDTO d)
        {
            #region 大件数走箱装数为0的不做计算
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value));
            }
            #endregion

            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);
            decimal decSaleAmt = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (decSaleAmt - d.sub_amt.GetValueOrDefault(0)) / (decSaleAmt == 0 ? 1 : decSaleAmt);

            d.cost_amt = d.cost_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.cost_price = d.cost_price.GetValueOrDefault(0);
            // sale_amt is computed before sale_price is replaced with 0 on the next line;
            // GetValueOrDefault makes that order harmless.
            d.sale_amt = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_price = d.sale_price.GetValueOrDefault(0);
        }
        #endregion

        #region 扫商品码刷新一览数据
        /// <summary>
        /// The import path works out large_qty, sub_amt, sale_total, tax and margin like the scan
        /// path, but leaves cost_amt, sale_amt and the null cost and sale prices as they are.
        /// </summary>
        protected override void RefreshImportDetailDTO(KODetailDTO d)
        {
            #region 大件数走箱装数为0的不做计算
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value));
            }
            #endregion

            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);

            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (d.tax.GetValueOrDefault(0) + 1);

            decimal decSaleAmt = d.sale_total.GetValueOrDefault(0);
            // Same margin rule as the scan row: (sale_total − sub_amt) / sale_total, dividing by 1
            // when the total is zero.
            d.avg_rate = (decSaleAmt - d.sub_amt.GetValueOrDefault(0)) / (decSaleAmt == 0 ? 1 : decSaleAmt);
        }
        #endregion

    }
}
