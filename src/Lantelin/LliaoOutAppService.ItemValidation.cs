/*
 * Filters goods for a warehouse business form, keeping only items with item_stock or combine_sta
 * equal to "1" and sale_flag not equal to "2". GetValidQueryableItems and GetValidItems apply that
 * rule to a query and to an in-memory list. GetInValidQueryableItems applies the opposite test and
 * builds an HTML message naming the rejected item numbers. ValidateItems checks one looked-up item
 * with a specific error for each failed rule, or silently filters several, and also drops
 * auto-convert component goods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoOutAppService
    {
        /// <summary>
        /// Narrows the query lazily; nothing runs until the caller enumerates it.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            #region 商品条件

            //管理库存或捆绑商品才可以发生仓库业务
            items = items.Where(e => e.item_stock == "1" || e.combine_sta == "1");
            //已淘汰的商品不允许选择
            items = items.Where(e => e.sale_flag != "2");

            #endregion

            return items;
        }

        /// <summary>
        /// Returns true on both of its return paths, so callers learn about rejected goods from
        /// msg, which is empty when none are rejected.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            #region 商品条件

            // Exact negation of GetValidQueryableItems, so each item lands in exactly one of the
            // two methods.
            items = items.Where(e => (e.item_stock != "1" && e.combine_sta != "1") || e.sale_flag == "2");
            List<InnerItemInfo> listItems = items.ToList();
            if (listItems.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }

            string priceItems = string.Empty;
            string stockItems = string.Empty;
            string combineItems = string.Empty;
            string saleItems = string.Empty;
            msg = string.Empty;

            foreach (var item in listItems)
            {
                // This test comes first, so an item that fails both rules is listed only under
                // this heading, not also as phased out.
                if (item.item_stock != "1" && item.combine_sta != "1")//不管理库存且非捆绑
                {
                    if (string.IsNullOrWhiteSpace(stockItems))
                    {
                        stockItems = "<br>不管理库存并且非捆绑商品：";
                    }
                    // Each item number gets a trailing comma; the label is added only once, before
                    // the first number.
                    stockItems += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == "2")//淘汰
                {
                    if (string.IsNullOrWhiteSpace(saleItems))
                    {
                        saleItems = "<br>已淘汰：";
                    }
                    saleItems += string.Format("{0},", item.item_no);
                }
            }
            if (!string.IsNullOrWhiteSpace(priceItems))
            {
                priceItems = priceItems.Substring(0, priceItems.Length - 1);
                msg = string.Format("{0}{1}。", msg, priceItems);
            }
            if (!string.IsNullOrWhiteSpace(stockItems))
            {
                // Drops the last comma, e.g. "<br>不管理库存并且非捆绑商品：A1,B2," becomes "...A1,B2" and then
                // ends with "。".
                stockItems = stockItems.Substring(0, stockItems.Length - 1);
                msg = string.Format("{0}{1}。", msg, stockItems);
            }
            if (!string.IsNullOrWhiteSpace(combineItems))
            {
                combineItems = combineItems.Substring(0, combineItems.Length - 1);
                msg = string.Format("{0}{1}。", msg, combineItems);
            }
            if (!string.IsNullOrWhiteSpace(saleItems))
            {
                saleItems = saleItems.Substring(0, saleItems.Length - 1);
                msg = string.Format("{0}{1}。", msg, saleItems);
            }

            #endregion
            return true;
        }

        /// <summary>
        /// Returns the number of usable items and fills validItems; on 0, msg says why and
        /// validItems is empty.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated like an empty one, so it gets the "does not exist or invalid"
            // message.
            List<InnerItemInfo> inItems = items ?? new List<InnerItemInfo>();
            List<string> autoConvertItems = null;
            if (inItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // A single match gets a separate check for each rule so msg can name the exact reason;
            // status is checked only here.
            if (inItems.Count == 1)
            {
                var dto = inItems.First();
                //状态必须有效
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许发生仓库业务！", itemNo);
                    return 0;
                }
                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                //判断是否为自动转货成分商品
                bool isComp = false;
                // The item counts as a component if it appears as a split line of any item whose
                // combine_sta is "4".
                var query = from i in Repository.t_bd_item_info
                            join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                            where i.combine_sta == "4" && c.item_no == dto.item_no
                            select c.item_no;
                isComp = query.Any();
                if (isComp)
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
                //判断库存
                if (dto.item_stock != "1" && dto.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
            }
            else
            {
                // With several matches the component lookup runs only when the TradeVersions
                // setting is "A"; otherwise autoConvertItems stays null and no component filtering
                // happens.
                if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
                {
                    var itemNos = inItems.Select(e => e.item_no).ToList();
                    var querys = from i in Repository.t_bd_item_info
                                 join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                 where i.combine_sta == "4" && itemNos.Contains(c.item_no)
                                 select c.item_no;
                    autoConvertItems = querys.ToList();
                }
            }
            // Applied to both branches; a single item that passed the checks above always survives
            // it.
            validItems = inItems.Where(e => (e.item_stock == "1" || e.combine_sta == "1") && e.sale_flag != "2").ToList();
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                // Removes component items silently rather than reporting them.
                validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();
            }
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// Same rule as GetValidQueryableItems, run in memory; items must not be null.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            List<InnerItemInfo> tempItems = items.Where(e => (e.sale_flag != "2") && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return tempItems;
        }


    }
}
