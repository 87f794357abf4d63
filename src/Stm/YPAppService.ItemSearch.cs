/*
 * Narrows the item query from GetAllQueryableItems for a stock and operator by search text or a
 * list of codes, matching each against the item number, sub-number, supplier, remark and barcode
 * fields. Each method returns a deferred IQueryable that callers can keep composing, and each
 * returns the unfiltered set when no search input is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.Stm {
    /// <summary>
    /// 盘点单应用服务类。
    /// </summary>
    public partial class YPAppService
 {
        protected virtual IQueryable<InnerItemInfo>
            GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false) {
            var items = GetAllQueryableItems(stockNo, curOperId);

            // Null, empty or whitespace-only input becomes "", so the check below returns every
            // item; otherwise surrounding spaces are dropped, e.g. " A01 " becomes "A01".
            string queryText = (string.IsNullOrEmpty(itemNo) || string.IsNullOrWhiteSpace(itemNo.Trim()))
                ? ""
                : itemNo.Trim();
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim())) return items;
            else {
                if (exactMatch) {
                    // Column values are trimmed before the equality test, so a stored "A01 " still
                    // matches "A01"; the item name is also compared.
                    items = items.Where(i => i.item_no.Trim() == queryText ||
                            i.item_subno.Trim() == queryText || i.item_supcust.Trim() == queryText
                            || i.item_rem.Trim() == queryText || i.item_barcode.Trim() == queryText
                            || i.item_name.Trim() == queryText);
                }
                else {
                    // Substring match on untrimmed columns: "A0" matches both "A01" and "XA0".
                    items = items.Where(i => i.item_no.Contains(queryText) ||
                            i.item_subno.Contains(queryText) || i.item_supcust.Contains(queryText)
                            || i.item_rem.Contains(queryText) || i.item_barcode.Contains(queryText)
                            || i.item_name.Contains(queryText));
                }

                return items;
            }
        }

        protected virtual IQueryable<InnerItemInfo> GetInQueryableItems(string stockNo, string curOperId,
            List<string> lstItemNo) {
            var items = GetAllQueryableItems(stockNo, curOperId);
            // A null or empty list skips filtering; unlike the text searches, the item name is not
            // checked.
            if (lstItemNo != null && lstItemNo.Count > 0) {
                items = items.Where(i => lstItemNo.Contains(i.item_no) ||
                        lstItemNo.Contains(i.item_subno) || lstItemNo.Contains(i.item_supcust)
                        || lstItemNo.Contains(i.item_rem) || lstItemNo.Contains(i.item_barcode));
            }

            return items;
        }

        protected virtual IQueryable<InnerItemInfo>
            GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo) {
            var items = GetAllQueryableItems(stockNo, curOperId);


            // The text is not trimmed here, so whitespace-only input still filters, keeping items
            // whose fields contain those spaces.
            if (!string.IsNullOrEmpty(itemNo)) {
                items = items.Where(i => i.item_no.Contains(itemNo) ||
                        i.item_subno.Contains(itemNo) || i.item_supcust.Contains(itemNo)
                        || i.item_rem.Contains(itemNo) || i.item_barcode.Contains(itemNo)
                        || i.item_name.Contains(itemNo));
            }

            return items;
        }
    }
}
