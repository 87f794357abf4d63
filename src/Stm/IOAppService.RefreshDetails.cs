/*
 * Builds stock in/out detail rows from item data and keeps their derived figures in step with
 * quantity and price. Convert2TDetailDTO projects item records into detail DTOs whose quantities
 * and amounts start at zero. Each refresh method recomputes pack count, line amount, sale total,
 * included tax and margin rate from real_qty, price, sale_price, tax and spec. The import overload
 * first copies mapped columns from a DataRow into the row and then runs the same recalculation,
 * which is repeated in four methods and must be changed in all of them together.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 出入库单服务类
    /// </summary>
    public partial class IOAppService
    {
      
        /// <summary>
        /// The select stays an IQueryable until ToList, so the query provider translates it. The
        /// purchase pack size and purchase tax become spec and tax, and avg_cost becomes
        /// cost_price. Quantities, amounts and memo start empty for the refresh methods to fill.
        /// </summary>
        protected override List<IODetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var itemDTOs = from item in items
                           select new IODetailDTO()
                           {
                               item_no= item.item_no,
                               item_name= item.item_name,
                               item_rem=item.item_rem,
                               item_supcust=item.item_supcust,
                               item_subno = item.item_subno,
                               item_size=item.item_size,
                               item_clsno=item.item_clsno,
                               item_clsname=item.item_clsname,
                               spec=item.purchase_spec,
                               tax =item.purchase_tax,
                               unit_no=item.unit_no,
                               item_price=item.item_price,
                               pro_code1=item.pro_code1,
                               pro_code2=item.pro_code2,
                               pro_code3=item.pro_code3,
                               pro_code4=item.pro_code4,
                               pro_code5=item.pro_code5,
                               pro_code6 =item.pro_code6,
                               stock_type=item.stock_type,
                               product_area=item.product_area,
                               large_qty = 0,
                               real_qty=0,
                               sale_price=item.sale_price,
                               price=item.price,//入库刷新出库时传进来的是价格管制中的销售价 
                               cost_price=item.avg_cost,
                               sub_amt=0,
                               sale_total=0,
                               tax_amt=0,
                               memo = ""
                           };
            // ToList runs the query and returns the materialized rows.
            return itemDTOs.ToList();
        }
        protected override void RefreshScanDetailDTO(IODetailDTO d)
        {
            // Pack count is real_qty divided by the purchase pack size, and a null spec counts as
            // 1, and so does a spec of 0. With real_qty 30 and spec 12 it is 2.5.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            // Tax is treated as already included in sub_amt. With sub_amt 113 and tax 0.13 this
            // gives 113 × 0.13 / 1.13 = 13.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax??0) / (1 + (d.tax??0));
            decimal sale_total = d.sale_total ?? 0;
            // avg_rate is the margin on the sale total. With sale_total 100 and sub_amt 80 it is
            // 0.2. A zero sale total divides by 1 instead, so the result is minus sub_amt.
            d.avg_rate = ((sale_total - (d.sub_amt ?? 0)) / (sale_total == 0 ? 1 : sale_total));

        }
        /// <summary>
        /// Applies the same formulas as the detail refresh, here to an item DTO.
        /// </summary>
        protected override void RefreshItemDTO(IOItemDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            decimal sale_total = d.sale_total ?? 0;
            d.avg_rate = ((sale_total - (d.sub_amt ?? 0)) / (sale_total == 0 ? 1 : sale_total));
         
        }
        /// <summary>
        /// Recomputes an imported row's figures from the values it already holds, without reading
        /// import data.
        /// </summary>
        protected override void RefreshImportDetailDTO(IODetailDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax??0) / (1 + (d.tax??0));
            decimal sale_total = d.sale_total ?? 0;
            d.avg_rate = ((sale_total - (d.sub_amt ?? 0)) / (sale_total == 0 ? 1 : sale_total));
        }
        /// <summary>
        /// 修改明细
        /// </summary>
        /// <param name="d"></param>
        /// <param name="columnMaps"></param>
        /// <param name="importData"></param>
        protected override void RefreshImportDetailDTO(IODetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Maps are applied in list order. Destination names not listed in the switch are
            // skipped silently.
            foreach (var map in columnMaps)
            {
                switch(map.dest)
                {
                    case "real_qty":
                        // Quantity accumulates instead of being replaced. A row holding 5 that
                        // imports 3 ends with 8, so repeated lines for one item add up.
                        d.real_qty = SIConverter.TryDec(d.real_qty) + SIConverter.TryDec(importData[map.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "item_barcode":
                        // A barcode is kept only for stock_type "P". Any other type gets an empty
                        // string.
                        d.item_barcode= d.stock_type == "P" ? SIConverter.TryStr(importData[map.source]):"";
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[map.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[map.source]);
                        break;
                   

                }
            }
            // The recalculation runs after all maps are applied, so amounts reflect the imported
            // quantity and price.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            decimal sale_total = d.sale_total ?? 0;
            d.avg_rate = ((sale_total - (d.sub_amt ?? 0)) / (sale_total == 0 ? 1 : sale_total));
        }
    }
}
