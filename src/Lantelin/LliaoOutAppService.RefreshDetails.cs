/*
 * Overrides for this outbound service that turn distinct item records into outbound detail DTOs
 * and recompute a single detail or item row in place from its price, quantity, pack size and tax
 * rate. Missing numeric values count as zero. Each method writes only to the DTO it receives and
 * keeps no state.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoOutAppService
    {
        /// <summary>
        /// 明細汇总最小粒度转DTO
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<LliaoOutDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection copies item attributes but starts every quantity and amount at zero.
            // valid_price takes the cost price, so later subtotals are priced at cost.
            var party_dests = items.Select(item => new LliaoOutDetailDTO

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
                large_qty = 0,     //订货数量,
                real_qty = 0,//出库数量
                sale_price = item.sale_price,//售价
                price = item.price,           //成本价
                valid_price = item.price,     //成本价
                cost_price = item.avg_cost,  //进价
                sub_amt = 0,    //小计
                tax_amt = 0,     //税额
                memo = ""

            });
            // Materialising here runs the query once and returns editable DTOs.
            return party_dests.ToList();
        }

        /// <summary>
        /// 刷新明细项数据
        /// </summary>
        /// <param name="d"></param>
        /// <param name="bFreshItem">是否刷品项相关信息</param>
        /// <param name="decFreshAmt">刷新的品条金额</param>
        /// <param name="bFreshWgt">是否用票箱来刷新重量</param>
        protected override void FreshDeatil(LliaoOutDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            //小计
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            // The flags and decFreshAmt are ignored here. All four amounts depend only on
            // valid_price, real_qty, sale_price and tax.
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            // Prices are tax-inclusive, so tax is taken out of the subtotal. Example: sub_amt 113
            // with tax 0.13 gives 113 × 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt * (d.tax ?? 0) / (1m + (d.tax ?? 0));
            // This is the net amount for the same example: 113 / 1.13 = 100.
            d.not_tax_amt = d.sub_amt / (1 + (d.tax ?? 0));
        }
        /// <summary>
        /// 根据当前行的值重新计算扫描明细DTO
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshScanDetailDTO(LliaoOutDetailDTO d)
        {

        }
        /// <summary>
        /// 刷新明细项数据
        /// </summary>
        /// <param name="d"></param>
        /// <param name="bFreshItem">是否刷品项相关信息</param>
        /// <param name="decFreshAmt">刷新的品条金额</param>
        /// <param name="bFreshWgt">是否用票箱来刷新重量</param>
        protected override void FreshItem(LliaoOutItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            //小计
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);

        }
        /// <summary>
        /// 根据当前行的值重新计算明细DTO
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshItemDTO(LliaoOutItemDTO d)
        {
            // box_conn_qty is a string, so only the exact text "0" skips the large-unit
            // calculation.
            if (d.box_conn_qty == "0")
            {
                // Otherwise the quantity is divided by spec, and a null or zero spec divides by 1.
                // Example: real_qty 24 with spec 12 gives 2.
                d.large_qty = 0;
            }
            else
            {
                //大单位数量
                d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            }
            //小计
            d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            // Same sales total rule as in the detail refresh.
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            //计算税额
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));

            //计算毛利
            decimal sale = d.sale_total.GetValueOrDefault();
            // Margin is (sales − cost) / sales. Example: sales 100 and cost 80 give 0.2. When
            // sales are zero it divides by 1, which gives −cost.
            d.avg_rate = (sale - d.sub_amt.GetValueOrDefault()) / (sale == 0 ? 1 : sale);
        }


        /// <summary>
        /// 根据当前行的值重新计算明细DTO-5400
        /// </summary>
        /// <param name="d"></param>
        protected override void RefreshImportDetailDTO(LliaoOutDetailDTO d)
        {

        }

    }
}
