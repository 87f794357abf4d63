/*
 * Builds purchase detail rows (PCDetailDTO) from item records and recomputes their derived
 * quantity and amount fields. The two Convert2TDetailDTO overloads turn a query of items or a
 * single item into detail rows whose quantities and amounts start at zero. The Refresh methods
 * share one calculation, run after scanning, item edits or import, that turns real_qty, price,
 * spec and tax into large_qty, sub_amt and tax_amt. The import overload first copies mapped
 * columns from a DataRow into the row and then runs the same calculation.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class PCAppService
    {
        /// <summary>
        /// 把待转换的集合转为明细集合
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<PCDetailDTO> Convert2TDetailDTO(IQueryable<EVMETOR.ESHOP5.Application.Core.DistinctInnerItemInfo> items)
        {
            // The projection runs on the IQueryable and ToList materializes it into a list. Unlike
            // the single-item overload, it does not assign stock_qty or price_diff. Both price and
            // purchase_price come from item.price.
            return items.Select(item => new PCDetailDTO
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
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = "",

                sale_price = item.sale_price,
                purchase_price = item.price

            }).ToList();
        }

        /// <summary>
        /// 把待转换的集合转为1行明细
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override PCDetailDTO Convert2TDetailDTO(EVMETOR.ESHOP5.Application.Core.DistinctInnerItemInfo item)
        {
            // Fills one row field by field, including stock_qty, which the query overload leaves
            // out. Quantities and amounts start at zero until a Refresh method recalculates them.
            var retVal = new PCDetailDTO();
            retVal.item_no = item.item_no;
            retVal.item_name = item.item_name;
            retVal.item_subno = item.item_subno;
            retVal.item_supcust = item.item_supcust;
            retVal.item_rem = item.item_rem;
            retVal.item_size = item.item_size;
            retVal.spec = item.purchase_spec;
            retVal.tax = item.purchase_tax;
            retVal.unit_no = item.unit_no;
            retVal.item_price = item.item_price;
            retVal.pro_code1 = item.pro_code1;
            retVal.pro_code2 = item.pro_code2;
            retVal.pro_code3 = item.pro_code3;
            retVal.pro_code4 = item.pro_code4;
            retVal.pro_code5 = item.pro_code5;
            retVal.pro_code6 = item.pro_code6;

            retVal.price_diff = 0; 
            retVal.stock_qty = item.stock_qty;
            retVal.purchase_price = item.price;
           
            retVal.large_qty = 0;
            retVal.real_qty = 0;
            retVal.price = item.price;
            retVal.cost_price = item.avg_cost;
            retVal.sub_amt = 0;
            retVal.tax_amt = 0;
            retVal.memo = "";

            retVal.sale_price = item.sale_price;
            retVal.purchase_price = item.price;
           
            return retVal;
        }


        protected override void RefreshScanDetailDTO(PCDetailDTO d)
        {
            // A spec of 0 is divided as 1 so there is no division by zero. For example, real_qty
            // 24 with spec 12 gives large_qty 2.
            d.large_qty = d.real_qty / (d.spec == 0 ? 1 : d.spec);
            d.sub_amt = d.price * d.real_qty;
            // sub_amt is treated as tax-inclusive, and the tax share is extracted from it. For
            // example, sub_amt 113 with tax 0.13 gives 113 × 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt * d.tax / (d.tax + 1);
        }

        protected override void RefreshItemDTO(PCItemDTO d)
        {
            // Uses the same calculation as the detail-row refresh, applied to an item DTO.
            d.large_qty = d.real_qty / (d.spec == 0 ? 1 : d.spec);
            d.sub_amt = d.price * d.real_qty;
            d.tax_amt = d.sub_amt * d.tax / (d.tax + 1);
        }

        protected override void RefreshImportDetailDTO(PCDetailDTO d)
        {
            d.large_qty = d.real_qty / (d.spec == 0 ? 1 : d.spec);
            d.sub_amt = d.price * d.real_qty;
            d.tax_amt = d.sub_amt * d.tax / (d.tax + 1);
        }

        protected override void RefreshImportDetailDTO(PCDetailDTO d, List<Application.Core.ImportColumnMap> columnMaps, System.Data.DataRow importData)
        {
            // Each map's dest name selects which field to fill. Any dest not listed in the switch
            // is ignored.
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        // Quantity is added to what the row already holds rather than replacing
                        // it. For example, an existing real_qty of 5 plus an imported 3 gives 8.
                        d.real_qty = d.real_qty.TryDec() + importData[map.source].TryDec();
                        break;
                    case "price":
                        // Prices overwrite the existing value instead of accumulating.
                        d.price = importData[map.source].TryDec();
                        break;
                    case "old_price":
                        d.old_price = importData[map.source].TryDec();
                        break;
                    case "stock_qty":
                        d.stock_qty = d.stock_qty.TryDec() + importData[map.source].TryDec();
                        break;
                }
            }


            // These run after all maps are applied so that the totals use the imported quantity
            // and price.
            d.large_qty = d.real_qty / (d.spec == 0 ? 1 : d.spec);
            d.sub_amt = d.price * d.real_qty;
            d.tax_amt = d.sub_amt * d.tax / (d.tax + 1);
        }
    }
}
