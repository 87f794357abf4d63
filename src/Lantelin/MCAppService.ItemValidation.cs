/*
 * Filters and checks items for stock-adjustment work by overriding base hooks on MCAppService. An
 * item passes when it manages stock (item_stock "1") or is a bundle (combine_sta "1") and is not
 * retired (sale_flag "2"). GetValidQueryableItems keeps a query's passing items;
 * GetInValidQueryableItems collects the failing ones into a message. ValidateItems works on the
 * list found for one item number, also rejecting items listed in t_bd_item_combsplit under a
 * combine_sta "4" item. CheckItemIsValid checks one item. Failure text goes back through msg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MCAppService

    {
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // The two filters compose into one deferred query, so nothing runs until the caller
            // enumerates the result.
            items = from e in items
                    where e.item_stock == "1" || e.combine_sta == "1"
                    select e;

            //排除淘汰商品
            items = from e in items
                    where e.sale_flag != "2"
                    select e;

            return items;
        }

        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // This is the exact negation of the filter in GetValidQueryableItems, so together they
            // split any query into two disjoint sets.
            var queryItems = from e in items
                             where e.item_stock != "1" && e.combine_sta != "1" || e.sale_flag == "2"
                             select e;

            // ToList runs the query once; the loop below works on the in-memory copy.
            var vidItems = queryItems.ToList();

            if (vidItems.Count <= 0)
            {
                msg = string.Empty;
                // The method returns true in every path, so callers learn about invalid items only
                // from msg being non-empty.
                return true;
            }

            string disableTip = string.Empty;
            string noStockTip = string.Empty;
            string combTip = string.Empty;
            string xxTip = string.Empty;
            msg = string.Empty;

            foreach (var entity in vidItems)
            {
                // Because of the else-if, an item that is both unmanaged and retired is listed
                // only under the not-managed label, never under both.
                if (entity.item_stock != "1" && entity.combine_sta != "1")
                {
                    if (string.IsNullOrWhiteSpace(noStockTip))
                    {
                        noStockTip = "<br>不管理库存并且非捆绑商品：";
                    }
                    // Each item number gets a trailing comma; the final one is cut off below
                    // before the closing mark is added.
                    noStockTip += string.Format("{0},", entity.item_no);
                }
                else if (entity.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(xxTip))
                    {
                        xxTip = "<br>已淘汰：";
                    }
                    xxTip += string.Format("{0},", entity.item_no);
                }
            }
            if (!string.IsNullOrWhiteSpace(disableTip))
            {
                disableTip = disableTip.Substring(0, disableTip.Length - 1);
                msg = msg + disableTip + "。";
            }

            if (!string.IsNullOrWhiteSpace(noStockTip))
            {
                // Drops the last comma, e.g. "...：A1,B2," becomes "...：A1,B2", and then "。" is
                // appended.
                noStockTip = noStockTip.Substring(0, noStockTip.Length - 1);
                msg = msg + noStockTip + "。";
            }

            if (!string.IsNullOrWhiteSpace(combTip))
            {
                combTip = combTip.Substring(0, combTip.Length - 1);
                msg = msg + combTip + "。";
            }

            if (!string.IsNullOrWhiteSpace(xxTip))
            {
                xxTip = xxTip.Substring(0, xxTip.Length - 1);
                msg = msg + xxTip + "。";
            }

            return true;
        }

        /// <summary>
        /// Returns the number of valid items, or 0 with msg set. One match is checked strictly with
        /// a specific message per rule; several matches are filtered silently.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            //修改库存规则
            #region 修改库存规则

            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, so it yields the "does not exist or is invalid"
            // message.
            var items2 = items ?? new List<InnerItemInfo>();

            List<string> autoConvertItems = null;
            if (items2.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (items2.Count == 1)
            {
                // Checks run in this order: status, retired, combsplit component, then stock
                // managed or bundle; the first failure wins.
                var dto = items2.First();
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
                //检查是否为自动转货成分商品
                var isZHItem = (from i in Repository.t_bd_item_info
                                join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                where i.combine_sta == "4" && c.item_no == dto.item_no
                                select 1).Any();
                if (isZHItem)
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生库存调整业务！", itemNo);
                    return 0;
                }

                if (dto.item_stock != "1" && dto.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
            }
            else
            {
                // Components of combine_sta "4" items are looked up for several matches only when
                // TradeVersions is "A"; otherwise autoConvertItems stays null and is not used to
                // filter.
                var tval = sysSetSrv.GetSystemValByVarId("TradeVersions", null, true);
                if (tval == "A")
                {
                    //检查是否自动拆合商品
                    var itemNos = items2.Select(e => e.item_no).ToList();
                    // One query covers all item numbers and returns those listed under a
                    // combine_sta "4" item.
                    var qq = from i in Repository.t_bd_item_info
                             join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                             where i.combine_sta == "4" && itemNos.Contains(c.item_no)
                             select c.item_no;
                    autoConvertItems = qq.ToList();
                }
            }

            //去除淘汰商品
            validItems = items2.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            //去除自动转货成分商品
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                // Removes the combsplit components found above from the already stock-filtered
                // list.
                validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();
            }

            // On the multi-match path, status is never checked, so only the stock, retired and
            // component rules can empty the list.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            #endregion

            return validItems.Count;
        }


        /// <summary>
        /// Checks status, then stock or bundle, then retired, stopping at the first failure; an
        /// item that is both unmanaged and retired gets the stock message.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许进行库存调整！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生库存调整业务！", item.item_no);
                return false;
            }

            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }

            return true;
        }
    }
}
