/*
 * Builds item queries for fuzzy search. Each method starts from GetAllQueryableItems for the
 * operator and, when search text is given, keeps items whose text columns or barcodes contain it.
 * The results stay unexecuted, so callers can add more filters.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        protected virtual IQueryable<t_bd_item_info> GetLikeQueryableItemsWithItemNameQuery(string curOperId, string itemNo)
        {
            var query = GetAllQueryableItems(curOperId);

            // Null or empty text skips filtering, so the whole operator item set is returned.
            if (!string.IsNullOrEmpty(itemNo))
            {
                var s = new { itemNo };
                // This query is not run here. It is nested into the item filter below, so text 123
                // matches an item with barcode 6901234.
                var barcode = Repository.t_bd_item_barcode.Where(a => a.item_barcode.Contains(s.itemNo)).Select(a =>a.item_no);
                
                query = query.Where(i => barcode.Contains(i.item_no)|| i.item_no.Contains(s.itemNo) || i.item_subno.Contains(s.itemNo) || i.item_supcust.Contains(s.itemNo) || i.item_rem.Contains(s.itemNo) || i.item_name.Contains(s.itemNo));
            }

            return query;
        }


        /// <summary>
        /// Applies the same search as the method above.
        /// </summary>
        protected virtual IQueryable<t_bd_item_info> GetLikeQueryableItemInfoWithItemNameQuery(string curOperId, string itemNo, string stock_no)
        {
            var query = GetAllQueryableItems(curOperId);

            if (!string.IsNullOrEmpty(itemNo))
            {
                var s = new { itemNo };
                var barcode = Repository.t_bd_item_barcode.Where(a => a.item_barcode.Contains(s.itemNo)).Select(a => a.item_no);

                query = query.Where(i => barcode.Contains(i.item_no) || i.item_no.Contains(s.itemNo) || i.item_subno.Contains(s.itemNo) || i.item_supcust.Contains(s.itemNo) || i.item_rem.Contains(s.itemNo) || i.item_name.Contains(s.itemNo));
            }

            return query;
        }
    }
}
