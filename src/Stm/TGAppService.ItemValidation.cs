/*
 * Decides which item records are usable for stock-adjustment business, in three overrides of the
 * base service. GetValidQueryableItems narrows a query to the usable records.
 * GetInValidQueryableItems runs the complementary filter and turns the rejected records into an
 * HTML message grouped by reason. ValidateItems checks an already loaded list for an entered item
 * number. A single match gets a message naming its specific rejection reason. Several matches are
 * filtered silently, which excludes auto-converted component items only when the TradeVersions
 * setting is "A".
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class TGAppService
    {
        /// <summary>
        /// 获取有效的查询对象。
        /// </summary>
        /// <param name="items">对象集合</param>
        /// <returns>有效的查询对象</returns>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Only filters are added here, so the query stays deferred and nothing is executed
            // until the caller enumerates it.
            items = items.Where(e => e.item_stock == "1" && e.combine_sta != "1");
            // A separate Where is combined with the previous one by AND, so a record must pass
            // both filters.
            items = items.Where(e => e.sale_flag != "2");
            return items;
        }

        /// <summary>
        /// 获取无效的查询对象
        /// </summary>
        /// <param name="items">对象集合</param>
        /// <param name="msg">查询无效提示信息</param>
        /// <returns>成功/失败</returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            //获取无效查询对象。
            items = items.Where(e => e.item_stock != "1" && e.combine_sta != "1" || e.sale_flag == "2");
            //转换查询对象
            List<InnerItemInfo> list = items.ToList();
            // An empty result clears msg rather than leaving it untouched, so callers can test msg
            // for emptiness.
            if (list.Count <= 0)
            {
                msg = string.Empty;
            }
            else
            {
                string combItemNo = string.Empty;
                string noStockItemNo = string.Empty;
                string disableItemNo = string.Empty;
                string saleFlag = string.Empty;
                // Each reason group is started lazily with its heading, and item numbers are
                // appended with a trailing comma.
                msg = string.Empty;
                foreach (InnerItemInfo dto in list)
                {
                    // Because of the else-if, a record matching both conditions is listed only
                    // under the first heading.
                    if (dto.item_stock != "1" && dto.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(noStockItemNo))
                        {
                            noStockItemNo = "<br>不管理库存并且非捆绑商品：";
                        }
                        // For example, items A and B give "<br>不管理库存并且非捆绑商品：A,B,", which is
                        // trimmed later to end in "A,B。".
                        noStockItemNo += string.Format("{0},", dto.item_no);
                    }
                    else if (dto.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(saleFlag))
                        {
                            saleFlag = "<br>已淘汰：";
                        }
                        saleFlag += string.Format("{0},", dto.item_no);
                    }
                }

                // Each non-empty group loses its trailing comma and gains "。". Groups are
                // concatenated in a fixed order.
                if (!string.IsNullOrWhiteSpace(combItemNo))
                {
                    combItemNo = combItemNo.Substring(0, combItemNo.Length - 1);
                    msg += combItemNo + "。";
                }
                if (!string.IsNullOrWhiteSpace(noStockItemNo))
                {
                    noStockItemNo = noStockItemNo.Substring(0, noStockItemNo.Length - 1);
                    msg += noStockItemNo + "。";
                }
                if (!string.IsNullOrWhiteSpace(disableItemNo))
                {
                    disableItemNo = disableItemNo.Substring(0, disableItemNo.Length - 1);
                    msg += disableItemNo + "。";
                }
                // For example, a single retired item C yields "<br>已淘汰：C。" appended after any
                // stock group.
                if (!string.IsNullOrWhiteSpace(saleFlag))
                {
                    saleFlag = saleFlag.Substring(0, saleFlag.Length - 1);
                    msg += saleFlag + "。";
                }
            }

            // The result is true whether or not invalid records were found, so callers must
            // inspect msg instead.
            return true;
        }

        /// <summary>
        /// 验证商品DTO集合
        /// </summary>
        /// <param name="items">商品DTO集合</param>
        /// <param name="itemNo">商品编码</param>
        /// <param name="validItems">商品DTO集合</param>
        /// <param name="msg">验证商品DTO集合返回信息</param>
        /// <returns>验证是否成功,成功时返回可用的商品DTO合集个数</returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated like an empty one, so it reaches the "does not exist or
            // invalid" message below.
            List<InnerItemInfo> originalItems = items == null ? new List<InnerItemInfo>() : items;
            //自动转货成分的商品编码合集。
            List<string> autoConvertItemNos = null;
            // Returning 0 signals failure. validItems is already an empty list at this point, so
            // callers never receive null.
            if (originalItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else
            {
                // With exactly one candidate, the checks run in this order, so only the first
                // failing rule is reported.
                if (originalItems.Count == 1)
                {
                    //DTO对象
                    var dto = originalItems.First();

                    //非活控商品
                    if (dto.status != "1")
                    {
                        msg = string.Format("商品【{0}】不允许发生仓库业务！", itemNo);
                        return 0;
                    }

                    //禁用商品
                    if (dto.sale_flag == "2")
                    {
                        msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                        return 0;
                    }

                    //捆绑商品
                    if (dto.item_stock != "1" && dto.combine_sta == "1")
                    {
                        // This check must come before the plain item_stock test below, so that
                        // bundled items get their own message.
                        msg = string.Format("商品【{0}】为捆绑商品，禁止发生库存调整业务！", itemNo);
                        return 0;
                    }

                    //拆装商品
                    var query = from i in Repository.t_bd_item_info
                                join c in Repository.t_bd_item_combsplit
                                on i.item_no equals c.comb_item_no
                                where i.combine_sta == "4" && c.item_no == dto.item_no
                                select 1;

                    // The query rejects the item when it appears as a component of any combination
                    // item whose combine_sta is "4".
                    if (query.Any())
                    {
                        msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生库存调整业务！", itemNo);
                        return 0;
                    }

                    //不管理库存商品
                    if (dto.item_stock != "1")
                    {
                        // If this check passes, the item also passes the list filter below, so the
                        // single-item path returns 1.
                        msg = string.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", itemNo);
                        return 0;
                    }

                }
                else
                {
                    //获取自动转货成分商品拆装单的商品。
                    if (sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) == "A")
                    {
                        // The item numbers are collected first so the join can filter on them as a
                        // list-contains condition.
                        List<string> itemNos = originalItems.Select(e => e.item_no).ToList();
                        var query = from i in Repository.t_bd_item_info
                                    join c in Repository.t_bd_item_combsplit
                                    on i.item_no equals c.comb_item_no
                                    where i.combine_sta == "4" &&
                                          itemNos.Contains(c.item_no)
                                    select c.item_no;

                        // If the setting is not "A", autoConvertItemNos stays null, and the
                        // exclusion step below is skipped.
                        autoConvertItemNos = query.ToList();
                    }
                }

                //过滤查询对象
                validItems = originalItems.Where(e => e.sale_flag != "2" && e.item_stock == "1" &&
                                                      e.combine_sta != "1").ToList();
                if (autoConvertItemNos != null && autoConvertItemNos.Any())
                {
                    // Matching is by item_no only, so every record sharing an excluded number is
                    // removed.
                    validItems = validItems.Where(e => !autoConvertItemNos.Contains(e.item_no)).ToList();
                }

                //无可用的商品
                if (validItems.Count == 0)
                {
                    msg = "没有符合条件的商品！";
                    return 0;
                }
                // On success, the count equals the size of validItems and msg is left unchanged.
                return validItems.Count;
            }
        }

    }
}
