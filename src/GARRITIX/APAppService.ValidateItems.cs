/*
 * Narrows the item records found for an item number to those usable for the request, returns their
 * count and sets a message when none qualify. A single record is checked strictly: status must be
 * "1", sale_flag must not be "2", it must not be a component of any combine_sta "4" item, and it
 * needs item_stock "1" unless it is combine_sta "1" or "P". With several records, components of
 * combine_sta "4" items are only looked up when the "TradeVersions" system value is "A".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class APAppService
    {
        #region override

        /// <summary>
        /// Returns 0 with msg set on any rejection, otherwise the count of validItems.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // validItems is assigned before any early return, so callers always get a list.
            validItems = new List<InnerItemInfo>(); List<string> autoConvertItems = null;
            if (items == null) items = new List<InnerItemInfo>();

            if (items.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // Both flags stay false for multiple records, so those always get the stricter filter
            // below.
            bool isCombSta = false;
            bool isBreak = false;

            if (items.Count == 1)
            {
                var dto = items.First();
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }

                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }

                if (dto.combine_sta.Equals("1"))
                    isCombSta = true;

                if (dto.combine_sta.Equals("P"))
                    isBreak = true;

                // True when dto's item_no is listed as a component of some item whose combine_sta
                // is "4".
                var isItemToBreak = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                    .Where(h => h.i.combine_sta == "4" && h.c.item_no == dto.item_no)
                    .Select(h => 1)
                    .Any();

                if (isItemToBreak)
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生要货业务！", itemNo);
                    return 0;
                }

                if (!isCombSta && !isBreak)
                {
                    if (dto.item_stock != "1")
                    {
                        msg = string.Format("商品【{0}】不管理库存，禁止发生要货业务！", itemNo);
                        return 0;
                    }
                }
            }
            else
            {
                if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
                {
                    var itemNos = items.Select(e => e.item_no).ToList();
                    autoConvertItems = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                        .Where(h => h.i.combine_sta == "4" && itemNos.Contains(h.c.item_no))
                        .Select(h => h.c.item_no)
                        .ToList();
                }
            }

            if (!isCombSta && !isBreak)
            {
                // A record with sale_flag "1" and item_stock "0" is dropped here but would be kept
                // by the looser filter.
                validItems = items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1" && e.combine_sta != "P").ToList();
            }
            else
            {
                validItems = items.Where(e => e.sale_flag != "2").ToList();
            }

            // Only non-null when the multi-record branch ran the lookup.
            if (autoConvertItems != null && autoConvertItems.Any())
                validItems = validItems.Where(i => autoConvertItems.Contains(i.item_no) == false).ToList();

            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            return validItems.Count;
        }


        #endregion
    }
}
