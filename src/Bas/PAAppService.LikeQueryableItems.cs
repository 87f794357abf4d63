/*
 * Builds item searches for a stock and operator. GetLikeQueryableItems takes the query from
 * GetAllQueryableItems and narrows it by matching a trimmed search text against six text fields,
 * either exactly or by substring. It returns the query without running it. DistinctQueryableItems
 * takes items already loaded into a list, copies each into a DistinctInnerItemInfo and removes
 * duplicates with InnerItemInfoComparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PAAppService
 
    {

        /// <summary>
        /// Returns the items of the stock whose number, sub number, supplier, remark, barcode or
        /// name matches itemNo; a match on any one field keeps the item.
        /// </summary>
        private IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            var allItems = this.GetAllQueryableItems(stockNo, curOperId);

            // Null, empty or whitespace-only input becomes "", so the check below reduces to an
            // empty test; otherwise the text is trimmed, e.g. "  A12 " becomes "A12".
            string queryText = (string.IsNullOrEmpty(itemNo) || string.IsNullOrWhiteSpace(itemNo.Trim())) ? "" : itemNo.Trim();
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
            {
                // With no search text nothing is filtered and every item from GetAllQueryableItems
                // is returned.
                return allItems;
            }

            IQueryable<InnerItemInfo> queryableItems = null;
            if (exactMatch)
            {
                // Both sides are trimmed before comparing, so an item_no stored as " A12 " equals
                // the query "A12".
                queryableItems = allItems.Where(i =>
                    i.item_no.Trim() == queryText ||
                    i.item_subno.Trim() == queryText ||
                    i.item_supcust.Trim() == queryText ||
                    i.item_rem.Trim() == queryText ||
                    i.item_barcode.Trim() == queryText ||
                    i.item_name.Trim() == queryText
                );
            }
            else
            {
                //模糊查询，包含指定的查询字符串
                queryableItems = allItems.Where(i =>
                    i.item_no.Contains(queryText) ||
                    i.item_subno.Contains(queryText) ||
                    i.item_supcust.Contains(queryText) ||
                    i.item_rem.Contains(queryText) ||
                    i.item_barcode.Contains(queryText) ||
                    i.item_name.Contains(queryText)
                );
            }
            // The filter is only composed here and runs when the caller enumerates the query.
            return queryableItems;
        }


        /// <summary>
        /// Copies each item field by field into DistinctInnerItemInfo before deduplicating; a null
        /// sale_price becomes 0 in the copy.
        /// </summary>
        private List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            var distinctItems = items.Select(i => new DistinctInnerItemInfo()
            {
                item_no = i.item_no,
                valid_days = i.valid_days,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_price = i.item_price,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                item_clsno = i.item_clsno,
                item_brand = i.item_brand,
                unit_no = i.unit_no,
                pro_code1 = i.pro_code1,
                pro_code2 = i.pro_code2,
                pro_code3 = i.pro_code3,
                pro_code4 = i.pro_code4,
                pro_code5 = i.pro_code5,
                pro_code6 = i.pro_code6,
                main_supcust = i.main_supcust,
                purchase_spec = i.purchase_spec,
                shipment_spec = i.shipment_spec,
                purchase_tax = i.purchase_tax,
                sale_tax = i.sale_tax,
                combine_sta = i.combine_sta,
                item_stock = i.item_stock,
                status = i.status,
                stock_type = i.stock_type,
                branch_no = i.branch_no,
                sale_flag = i.sale_flag,
                price = i.price,
                base_price = i.base_price,
                sale_price = i.sale_price ?? 0m,
                vip_price = i.vip_price,
                scheme_price = i.scheme_price,
                vip_price2 = i.vip_price2,
                vip_price3 = i.vip_price3,
                vip_price4 = i.vip_price4,
                vip_price5 = i.vip_price5,
                base_price1 = i.base_price1,
                base_price2 = i.base_price2,
                base_price3 = i.base_price3,
                base_price4 = i.base_price4,
                base_price5 = i.base_price5,
                base_price6 = i.base_price6,
                base_price7 = i.base_price7,
                base_price8 = i.base_price8,
                product_area = i.product_area,
                branch_price = i.branch_price,
                stock_qty=i.stock_qty,
                avg_cost=i.avg_cost
            });
            // InnerItemInfoComparer decides which copies count as duplicates; ToList runs the
            // projection and the Distinct right away.
            return distinctItems.Distinct(new InnerItemInfoComparer()).ToList();
        }
    }
}
