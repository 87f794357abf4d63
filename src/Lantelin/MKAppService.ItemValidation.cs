/*
 * Filters and validates item records for stock adjustment, all by one rule: an item qualifies when
 * it manages stock (item_stock "1") or is a bundle (combine_sta "1"), and its sale_flag is not
 * "2". GetValidQueryableItems and GetValidItems apply that rule to a query or a list.
 * GetInValidQueryableItems applies its negation and builds a message naming the rejected item
 * numbers. ValidateItems adds status checks and a database lookup that excludes components of
 * items with combine_sta "4".
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 库存调整管理，模板入库
    /// </summary>
    public partial class MKAppService
    {

        /// <summary>
        /// 获取符合要求的子商品信息数组
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // The query stays deferred, so the filter runs when the caller enumerates it.
            return items
                .Where(e => e.item_stock == "1" || e.combine_sta == "1")    //管理库存 或者 捆绑商品
                .Where(e => e.sale_flag != "2");   //未淘汰          
        }

        /// <summary>
        /// 获取在检验结果集下，不符合要求的商品提示信息
        /// </summary>
        /// <param name="items">检验结果集</param>
        /// <param name="msg">返回提示信息</param>
        /// <returns></returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // This is the exact negation of the rule in GetValidQueryableItems, so each input item
            // falls into exactly one of the two results.
            var result = items
                .Where(e => (e.item_stock != "1" && e.combine_sta != "1") || e.sale_flag == "2")
                .ToList();
            if (result.Count <= 0)
            {
                msg = string.Empty;
            }
            else
            {
                string notAlow = string.Empty;
                string isSale = string.Empty;
                // msg is reset before appending, so any text the caller passed in is discarded.
                msg = string.Empty;
                foreach (var item in result)
                {
                    // An item that fails both tests is listed only in the stock group, because the
                    // eliminated check is an else branch.
                    if (item.item_stock != "1" && item.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(notAlow))
                        {
                            // The header is added once, on the first matching item; each item
                            // number then gets a trailing comma.
                            notAlow = "<br>不管理库存并且非捆绑商品：";
                        }

                        notAlow += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(isSale))
                        {
                            isSale = "<br>已淘汰：";
                        }
                        isSale += string.Format("{0},", item.item_no);
                    }
                }
                if (!string.IsNullOrWhiteSpace(notAlow))
                {
                    // This drops the last comma: for items A01 and A02 the group becomes the
                    // header plus "A01,A02", then a full stop is added.
                    notAlow = notAlow.Substring(0, notAlow.Length - 1);
                    msg += notAlow + "。";
                }
                if (!string.IsNullOrWhiteSpace(isSale))
                {
                    isSale = isSale.Substring(0, isSale.Length - 1);
                    msg += isSale + "。";
                }
            }

            // This returns true whether or not invalid items were found; msg is empty only when
            // every item passed.
            return true;
        }

        /// <summary>
        /// 子商品验证
        /// </summary>
        /// <param name="items"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // The out list is assigned first so every early return leaves it empty.
            validItems = new List<InnerItemInfo>();

            // A null list is treated like an empty one and reported as missing or invalid.
            var allItems = items ?? new List<InnerItemInfo>();
            InnerItemInfo item;
            if (allItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            List<string> autoConvertItems = null;

            // With one item, each failed check returns 0 with its own message; with several items,
            // failing ones are filtered out below without a message.
            if (allItems.Count == 1)
            {
                item = allItems.First();

                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许发生仓库业务！", itemNo);
                    return 0;
                }

                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }

                bool isConvertItem = false;

                // This looks for any item with combine_sta "4" whose split table lists this item
                // as a component; one such row rejects it. Unlike the multi-item branch, this
                // check does not depend on TradeVersions.
                isConvertItem = (from i in Repository.t_bd_item_info
                                 join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                 where i.combine_sta == "4"
                                 && c.item_no == item.item_no
                                 select 1).Any();
                if (isConvertItem)
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生库存调整业务！", itemNo);
                    return 0;
                }

                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
            }
            else
            {
                // For several items, the component exclusion runs only when the TradeVersions
                // value is "A"; otherwise autoConvertItems stays null and the later filter is
                // skipped.
                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) == "A")
                {
                    // All item numbers go into one query through Contains instead of one lookup
                    // per item.
                    var itemNos = allItems.Select(e => e.item_no).ToList();
                    autoConvertItems = (from i in Repository.t_bd_item_info
                                        join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                        where i.combine_sta == "4"
                                        && itemNos.Contains(c.item_no)
                                        select c.item_no).ToList();
                }
            }

            validItems = allItems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1"))     //剔除停用或者不管理库存的或者不捆绑的商品
                .ToList();

            if (autoConvertItems != null && autoConvertItems.Any())
                validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no))
                    .ToList();

            // If nothing survives the filters, 0 signals failure; otherwise the survivor count is
            // returned and msg is left unchanged.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            return validItems.Count;
        }

        /// <summary>
        /// 获取符合要求的子商品信息数组
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // This uses the same predicate as ValidateItems, without the status or component
            // checks.
            var dtos = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1"))     //剔除停用或者不管理库存的或者不捆绑的商品
                .ToList();

            return dtos;
        }

    }
}
