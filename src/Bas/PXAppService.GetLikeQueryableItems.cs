/*
 * Narrows the item query from GetAllQueryableItems by a search text, matching it against six item
 * fields either exactly after trimming or as a substring; blank text returns the unfiltered query.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService

    {
        private IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId,
            string itemNo, bool exactMatch = false)
        {
            IQueryable<InnerItemInfo> result;
            result = GetAllQueryableItems(stockNo, curOperId);
            // Whitespace-only input becomes an empty string, so "  " behaves like null.
            var queryText = (!string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo))
                ? itemNo.Trim()
                : ""; //如果传值为空，则获取所有商品的数据
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
                return result;
            else
            {
                if (exactMatch)
                {
                    // Stored values are trimmed before comparing, so " A01 " equals "A01"; a match
                    // in any one of the six fields keeps the item.
                    result = result.Where(i => i.item_no.Trim() == queryText || i.item_subno.Trim() == queryText
                                || i.item_supcust.Trim() == queryText || i.item_rem.Trim() == queryText
                                || i.item_barcode.Trim() == queryText || i.item_name.Trim() == queryText);
                }
                else
                {
                    // The stored fields are not trimmed here, so "A0" matches item number "A01".
                    result = result.Where(i => i.item_no.Contains(queryText) || i.item_subno.Contains(queryText)
                                || i.item_supcust.Contains(queryText) || i.item_rem.Contains(queryText)
                                || i.item_barcode.Contains(queryText) || i.item_name.Contains(queryText));
                }
                // Only a query is built here; filtering runs when the caller enumerates it.
                return result;
            }
        }


    }
}
