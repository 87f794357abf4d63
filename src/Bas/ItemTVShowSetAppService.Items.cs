/*
 * Turns a query of distinct items into rows for the item selection window, copying eight fields
 * and running the query at once.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class ItemTVShowSetAppService
    {
        /// <summary>The picked items as rows of the item selection window.</summary>
        private List<ItemTVBaseDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // ToList runs the query here, so any filter or paging must be applied to items before
            // this call.
            return items.Select(i => new ItemTVBaseDTO
            {
                item_no = i.item_no,
                item_subno = i.item_subno,
                item_name = i.item_name,
                unit_no = i.unit_no,
                item_size = i.item_size,
                item_rem = i.item_rem,
                price = i.price,
                stock_qty = i.stock_qty
            }).ToList();
        }
    }
}
