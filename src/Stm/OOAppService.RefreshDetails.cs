/*
 * Builds and recalculates wholesale quote detail rows. Convert2TDetailDTO copies item query
 * results into detail DTOs with every quantity and amount set to zero. The Refresh methods then
 * recompute the derived fields from real_qty, price, sale_price, spec and tax. The import overload
 * with column maps first copies the mapped DataRow values into the row and then runs the same
 * recalculation, so the amounts reflect the imported quantity and price.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 批发报价单（SO)
    /// </summary>
    public partial class OOAppService
    {
        /// <summary>
        /// 物料查询结果转换到球台Detail，这个用于物料采集扫描进单加载球台时物料转换
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<OODetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            //这个方法需要自行覆写
            var infos = items.Select(item => new OODetailDTO
            {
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
                large_qty = 0,
                real_qty = 0,//采集有扫描数量的时候扫描的数量是基本单位，这里注意重新计算大的数量
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                box_conn_qty = item.box_conn_qty
            }).ToList();
            // ToList runs the query. spec and tax come from purchase_spec and purchase_tax, and
            // cost_price comes from avg_cost; the zeroed quantities and totals stay zero until a
            // Refresh method recomputes them.
            return infos;
        }


        #region 金额刷新

        /// <summary>
        /// Null numbers count as zero. The order matters: tax_amt and avg_rate read the sub_amt and
        /// sale_total values set just above them.
        /// </summary>
        protected override void RefreshScanDetailDTO(OODetailDTO d)
        {
            // This is an ordinal string comparison, so a null box_conn_qty or any text other than
            // "0" takes the else branch.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                // A null or zero spec divides by 1, so large_qty then equals real_qty. For
                // example, real_qty 24 with spec 12 gives 2.
                d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            // sub_amt is treated as including tax. For example, sub_amt 113 with tax 0.13 gives
            // 113 × 0.13 / 1.13 = 13.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            var tmpSaleTotal = d.sale_total ?? 0;
            // For example, sale_total 200 and sub_amt 150 give 50 / 200 = 0.25. When sale_total is
            // 0 the divisor becomes 1, so avg_rate equals minus sub_amt.
            d.avg_rate = (tmpSaleTotal - (d.sub_amt ?? 0)) / (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }
        /// <summary>
        /// 这个方法是采集刷新的时候辅助方法，用来刷新明细的金额相关属性
        /// </summary>
        /// <param name="d"></param>
        /// <param name="bFreshItem"></param>
        /// <param name="decFreshAmt"></param>
        /// <param name="bFreshWgt"></param>
        protected override void FreshItem(OOItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // Only sub_amt is recomputed here; the other amounts and the three flag and amount
            // parameters are not used.
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0); //这个方法是前台刷新的时候辅助方法，用来刷新明细的金额相关属性
        }
        /// <summary>
        /// This uses the same formulas as RefreshScanDetailDTO, applied to an item DTO instead of a
        /// detail DTO.
        /// </summary>
        protected override void RefreshItemDTO(OOItemDTO d)
        {
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            var tmpSaleTotal = d.sale_total ?? 0;
            d.avg_rate = (tmpSaleTotal - (d.sub_amt ?? 0)) / (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }

        /// <summary>
        /// This matches the scan refresh but also fills not_tax_amt.
        /// </summary>
        protected override void RefreshImportDetailDTO(OODetailDTO d)
        {
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            }
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            // For example, sub_amt 113 with tax 0.13 gives 113 / 1.13 = 100, so not_tax_amt plus
            // tax_amt equals sub_amt.
            d.not_tax_amt = (d.sub_amt ?? 0) / (1 + (d.tax ?? 0));
            var tmpSaleTotal = d.sale_total ?? 0;
            d.avg_rate = (tmpSaleTotal - (d.sub_amt ?? 0)) / (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }

        /// <summary>
        /// Each map copies its source column into the field named by dest. Maps whose dest matches
        /// no case are skipped, and a later map with the same dest overwrites an earlier one.
        /// </summary>
        protected override void RefreshImportDetailDTO(OODetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            //这个方法只刷新导入影响到的信息
            foreach (var columnMap in columnMaps)
            {
                switch (columnMap.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[columnMap.source]);
                        // A negative imported quantity is clamped to 0. A null result stays null,
                        // because the comparison with null is false.
                        if (d.real_qty < 0) d.real_qty = 0;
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
            //大件数量,扫描过来的数量初始化为大数量为0，根据照排置与不置数量是大还是小来赋值
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            }
            // These amounts are recomputed only after every map has been applied, so they use the
            // imported real_qty and price.
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            d.not_tax_amt = (d.sub_amt ?? 0) / (1 + (d.tax ?? 0));
            var tmpSaleTotal = d.sale_total ?? 0;
            d.avg_rate = (tmpSaleTotal - (d.sub_amt ?? 0)) / (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }
        #endregion
    }
}
