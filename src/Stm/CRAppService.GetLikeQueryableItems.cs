/*
 * Narrows the items returned by GetAllQueryableItemsByBarcode for a stock and operator to those
 * matching a search text, either exactly or by substring. Barcode rows that match the text add
 * their item numbers, so an item also matches through any of its barcodes. The result stays an
 * IQueryable so callers can keep composing it.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService
    {
        /// <summary>
        /// 增加功能：模糊查询
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="curOperId"></param>
        /// <param name="itemNo"></param>
        /// <param name="exactMatch"></param>
        /// <returns></returns>
        protected IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            IQueryable<InnerItemInfo> items = GetAllQueryableItemsByBarcode(stockNo, curOperId);
            // Null, empty or whitespace-only input becomes an empty string; other input is
            // trimmed.
            string queryText = !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim()) ? itemNo.Trim() : "";
            // Blank search text returns the full unfiltered item set.
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
                return items;
            if (exactMatch)
            {
                List<string> itemNos = new List<string>();
                //如果条码档条码匹配时，也使用货号去匹配
                var queryableBarcode = Repository.t_bd_item_barcode.Where(r => r.item_barcode == queryText);
                // The matching item numbers are loaded into a list, which the item filter uses;
                // with no barcode match the list stays empty and adds no matches.
                if (queryableBarcode.Any())
                {
                    itemNos = queryableBarcode.Select(r => r.item_no).Distinct().ToList();
                }

                // Item fields are trimmed before the comparison, so input " A01 " matches item_no
                // "A01 "; the barcode-derived item numbers are compared untrimmed.
                items = items.Where(i =>
                        i.item_no.Trim() == queryText ||
                        i.item_subno.Trim() == queryText ||
                        i.item_supcust.Trim() == queryText ||
                        i.item_rem.Trim() == queryText ||
                        itemNos.Contains(i.item_no) ||
                        i.item_name.Trim() == queryText
                );
            }
            else
            {
                List<string> itemNos = new List<string>();
                //如果条码档条码匹配时，也使用货号去匹配
                var queryableBarcode = Repository.t_bd_item_barcode.Where(r => r.item_barcode.Contains(queryText));
                if (queryableBarcode.Any())
                {
                    itemNos = queryableBarcode.Select(r => r.item_no).Distinct().ToList();
                }

                // Substring match on untrimmed fields, so "01" matches item_no "A010".
                items = items.Where(i =>
                        i.item_no.Contains(queryText) ||
                      i.item_subno.Contains(queryText) ||
                      i.item_supcust.Contains(queryText) ||
                      i.item_rem.Contains(queryText) ||
                      itemNos.Contains(i.item_no) ||
                      i.item_name.Contains(queryText)
                     );
            }

            return items;
        }
    }
}
