/*
 * Reorders a list of item DTOs using two query parameters: "sort" picks one item field and "order"
 * picks the direction. A sort name that is null or not in the switch falls back to item_no. When
 * no "sort" key is present at all, the list is ordered by item_no ascending.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService
    {
        /// <summary>
        /// Returns a new list built by ToList, so the list object passed in is not reordered.
        /// </summary>
        protected override List<POItemDTO> SortList(List<POItemDTO> items, Dictionary<string, object> dicQueryParams)
        {
            string sort;
            Func<POItemDTO, object> fieldSelector;
            if (dicQueryParams.ContainsKey("sort"))
            {
                sort = dicQueryParams["sort"] == null ? "item_no" : Convert.ToString(dicQueryParams["sort"]);
                // Indexing "order" requires that key whenever "sort" is present. The dynamic
                // ToObject<string>() call needs the stored value to expose that method at runtime.
                string order = dicQueryParams["order"] == null ? "" : ((dynamic)dicQueryParams["order"]).ToObject<string>();
                // Only the exact lowercase "asc" sorts ascending. An empty, null, "ASC" or "desc"
                // value sorts descending.
                bool isAsc = order == "asc";
                fieldSelector = null;
                switch (sort)
                {
                    case "item_no":
                        fieldSelector = e => e.item_no;
                        break;
                    case "item_subno":
                        fieldSelector = e => e.item_subno;
                        break;
                    case "item_name":
                        fieldSelector = e => e.item_name;
                        break;
                    case "unit_no":
                        fieldSelector = e => e.unit_no;
                        break;
                    case "item_size":
                        fieldSelector = e => e.item_size;
                        break;
                    case "item_rem":
                        fieldSelector = e => e.item_rem;
                        break;
                    case "price":
                        fieldSelector = e => e.price;
                        break;
                    case "sale_price":
                        fieldSelector = e => e.sale_price;
                        break;
                    case "stock_qty":
                        fieldSelector = e => e.stock_qty;
                        break;
                    default:
                        fieldSelector = e => e.item_no;
                        break;
                }
                if (isAsc)
                {
                    // OrderBy is stable, so items with equal keys keep their incoming relative
                    // order.
                    items = items.OrderBy(fieldSelector).ToList();
                }
                else
                {
                    items = items.OrderByDescending(fieldSelector).ToList();
                }
            }
            else
            {
                // This is the path taken when the query carries no "sort" key.
                fieldSelector = e => e.item_no;
                items = items.OrderBy(fieldSelector).ToList();
            }
            return items;
        }
    }
}
