/*
 * Filters and checks items for stock operations: the first two methods work on a query, and the
 * last two work on lists already loaded. GetValidQueryableItems narrows a query to items that
 * manage stock, are not combine_sta '1', and are not sale_flag '2'. GetInValidQueryableItems loads
 * rejected items and builds a message that groups their item numbers by reason. ValidateItems
 * gives a specific error for a single item, and for several items it filters silently, also
 * dropping components of combine_sta '4' items. GetValidItems applies a looser filter that keeps
 * combine_sta '1' items.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class KOAppService
    {
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Both conditions are composed into the query, so filtering runs at the data source.
            // An item with item_stock '1' and combine_sta '1' is dropped here.
            items = items.Where(e => e.item_stock == "1" && e.combine_sta != "1");
            items = items.Where(e => e.sale_flag != "2");
            return items;
        }

        /// <summary>
        /// Returns true on both paths, so the outcome is carried only in msg, which is empty when
        /// no item matches.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref String msg)
        {
            // The predicate is the first loop branch OR'd with the second, so each loaded item
            // lands in one group. An item meeting both conditions goes to the stock group, because
            // that branch is tested first and continues.
            List<InnerItemInfo> invalidItems = items.Where(e => (e.item_stock != "1" && e.combine_sta != "1") || e.sale_flag == "2").ToList<InnerItemInfo>();
            if (invalidItems.Count <= 0)
            {
                msg = String.Empty;
                return true;
            }
            String sStockItems = String.Empty;
            String sComboItems = String.Empty;
            String sComboStockItems = String.Empty;
            String sSaleFlagItems = String.Empty;
            String sComboStockSaleFlagItems = String.Empty;
            msg = String.Empty;
            foreach (InnerItemInfo dto in invalidItems)
            {
                if (dto.item_stock != "1" && dto.combine_sta != "1")
                {
                    // The group header is added only with the group's first item, so a group with
                    // no items adds nothing to msg.
                    if (String.IsNullOrWhiteSpace(sStockItems)) sStockItems = "<br>不管理库存并且非捆绑商品：";
                    sStockItems += String.Format("{0},", dto.item_no);
                    continue;
                }
                if (dto.sale_flag == "2")
                {
                    if (String.IsNullOrWhiteSpace(sSaleFlagItems)) sSaleFlagItems = "<br>已淘汰：";
                    sSaleFlagItems += String.Format("{0},", dto.item_no);
                    continue;
                }
            }
            if (!String.IsNullOrWhiteSpace(sComboStockItems))
            {
                sComboStockItems = sComboStockItems.Substring(0, sComboStockItems.Length - 1);
                msg += String.Concat(sComboStockItems, "。");
            }
            if (!String.IsNullOrWhiteSpace(sStockItems))
            {
                // Trims the trailing comma left by the per-item format. For example, items A01 and
                // A02 give the header plus 'A01,A02', and '。' is then appended.
                sStockItems = sStockItems.Substring(0, sStockItems.Length - 1);
                msg += String.Concat(sStockItems, "。");
            }
            if (!String.IsNullOrWhiteSpace(sComboItems))
            {
                sComboItems = sComboItems.Substring(0, sComboItems.Length - 1);
                msg += String.Concat(sComboItems, "。");
            }
            if (!String.IsNullOrWhiteSpace(sSaleFlagItems))
            {
                sSaleFlagItems = sSaleFlagItems.Substring(0, sSaleFlagItems.Length - 1);
                msg += String.Concat(sSaleFlagItems, "。");
            }
            if (!String.IsNullOrWhiteSpace(sComboStockSaleFlagItems))
            {
                sComboStockSaleFlagItems = sComboStockSaleFlagItems.Substring(0, sComboStockSaleFlagItems.Length - 1);
                msg += String.Concat(sComboStockSaleFlagItems, "。");
            }
            return true;
        }

        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref String msg)
        {
            // validItems is assigned before any early return, so callers get a list on every path.
            // A null items list is treated as empty.
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> itemInfoDtos = items ?? new List<InnerItemInfo>();
            var autoConvertItems = new List<string>();
            autoConvertItems = null;
            if (itemInfoDtos.Count == 0)
            {
                msg = String.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // For a single item, the checks run in this order and the first rule that fails
            // decides msg.
            if (itemInfoDtos.Count == 1)
            {
                var dto = itemInfoDtos.First();
                if (dto.status != "1")
                {
                    msg = String.Format("商品【{0}】不允许发生仓库业务！", itemNo);
                    return 0;
                }
                if (dto.sale_flag == "2")
                {
                    msg = String.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                if (dto.item_stock != "1" && dto.combine_sta == "1")
                {
                    msg = String.Format("商品【{0}】为捆绑商品，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
                // Rejects the item when it appears as a component in t_bd_item_combsplit of any
                // item whose combine_sta is '4'.
                var query = from i in Repository.t_bd_item_info
                            join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                            where i.combine_sta == "4" && c.item_no == dto.item_no
                            select 1;
                if (query.Any())
                {
                    msg = String.Format("商品【{0}】是自动转货成分商品，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
                if (dto.item_stock != "1")
                {
                    msg = String.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
            }
            else
            {
                // With several items, no per-item message is built. Only when the TradeVersions
                // setting is 'A' are components of combine_sta '4' items collected for removal
                // below.
                string trade = sysSetSrv.GetSystemValByVarId("TradeVersions", null, true);
                if (trade == "A")
                {
                    List<string> itemNos = itemInfoDtos.Select(e => e.item_no).ToList<string>();
                    var query = from i in Repository.t_bd_item_info
                                join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                where i.combine_sta == "4" && itemNos.Contains(c.item_no)
                                select c.item_no;
                    autoConvertItems = query.ToList<string>();
                }
            }
            // For example, three items where one has sale_flag '2' and none are in
            // autoConvertItems leave two here, so 2 is returned. A single item that passed the
            // checks above is still dropped here when its combine_sta is '1', which gives the
            // generic message.
            validItems = itemInfoDtos.Where(e => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1").ToList<InnerItemInfo>();
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                validItems = validItems.Where(e => !(autoConvertItems.Contains(e.item_no))).ToList<InnerItemInfo>();
            }
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Unlike ValidateItems, items with combine_sta '1' are kept whether or not item_stock
            // is '1'. sale_flag '2' excludes an item in every case.
            List<InnerItemInfo> validItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList<InnerItemInfo>();
            return validItems;
        }
    }
}
