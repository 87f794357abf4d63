/*
 * Narrows the store's sellable-item query by a free-text term. The term is matched against item
 * number, sub-number, supplier field, remark, name, or any barcode linked to the item, either
 * exactly or as a substring. Barcodes are resolved first into an in-memory list of item numbers,
 * which the item filter then checks.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
  /// <summary>
  /// 盘点服务类
  /// </summary>
  public partial class DCAppService
  {

    /// <summary>
    /// 泛查询商品
    /// datasource数据源=虚拟视图商品库存表
    /// </summary>
    /// <param name="stockNo">门店</param>
    /// <param name="curOperId">当前登录账号Id</param>
    /// <param name="itemNo">公盘|货号checkbox_apply_no</param>
    /// <param name="exactMatch">是否精确匹配，默认为false</param>
    protected IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
    {
      //找到该门店下的所有可售商品
      IQueryable<InnerItemInfo> items = GetAllQueryableItemsByBarcode(stockNo, curOperId);
      // A null, empty or whitespace-only itemNo becomes "", so all items from
      // GetAllQueryableItemsByBarcode are returned unfiltered.
      string queryText = (!string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim())) ? itemNo.Trim() : "";
      if (!string.IsNullOrEmpty(queryText) && !string.IsNullOrWhiteSpace(queryText.Trim()))
      {
        if (exactMatch)
        {
          List<string> itemNos = new List<string>();
          // In exact mode, "6901" matches only a barcode equal to "6901".
          IQueryable<t_bd_item_barcode> queryBarcodes = Repository.t_bd_item_barcode.Where(r => r.item_barcode == queryText);
          // If no barcode matches, itemNos stays empty and the barcode clause matches nothing.
          if (queryBarcodes.Any())
          {
            // Distinct collapses several barcodes that share one item into a single item number.
            itemNos = queryBarcodes.Select(r => r.item_no).Distinct().ToList();
          }
          // Item fields are trimmed before comparison.
          items = items.Where(i => i.item_no.Trim() == queryText
            || (i.item_subno.Trim() == queryText)
            || (i.item_supcust.Trim() == queryText)
            || (i.item_rem.Trim() == queryText)
            || (itemNos.Contains(i.item_no))
            || (i.item_name.Trim() == queryText));
        }
        else
        {
          List<string> itemNos = new List<string>();
          // In substring mode, "690" matches any barcode containing it.
          IQueryable<t_bd_item_barcode> queryBarcodes = Repository.t_bd_item_barcode.Where(r => r.item_barcode.Contains(queryText));
          if (queryBarcodes.Any())
          {
            itemNos = queryBarcodes.Select(r => r.item_no).Distinct().ToList();
          }
          items = items.Where(i => i.item_no.Contains(queryText)
                       || i.item_subno.Contains(queryText)
                       || i.item_supcust.Contains(queryText)
                       || i.item_rem.Contains(queryText)
                      || itemNos.Contains(i.item_no)
                      || i.item_name.Contains(queryText));
        }
      }
      // The result is still an unexecuted query, so callers can add further filters or paging
      // before running it.
      return items;
    }


  }
}
