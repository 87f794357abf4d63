/*
 * Narrows an item query to the items that may be sold, choosing its rules by the "TradeVersions"
 * system value. Both branches filter on stock and combination status, drop sale_flag "2", and drop
 * sale_flag "3" items unless branch delivery buying is allowed. They treat components of
 * combine_sta "4" combinations in opposite ways: one keeps them and the other removes them.
 */
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        /// <summary>
        /// 获取有效的销售商品
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            IQueryable<InnerItemInfo> itemList = items;
            if (this.sysSetSrv.GetSystemValByVarId("TradeVersions", null, true) == "A")
            {
                // Loads into memory the component item numbers (item_no of t_bd_item_combsplit) of
                // every combination item whose combine_sta is "4", so that Contains can be used in
                // the next filter.
                List<string> itemList4 = (from i in Repository.t_bd_item_info
                                 join c in Repository.t_bd_item_combsplit
                                 on i.item_no equals c.comb_item_no
                                 select new { i, c }
                                  ).Where(i => i.i.combine_sta == "4").Select(c => c.c.item_no).ToList();
                // Keeps stock items ("1") and any non-stock item that has item_sup_flag "C", has
                // combine_sta "1" or "P", or is a component from the list above.
                itemList = itemList.Where(e => e.item_stock == "1" || e.item_stock != "1" && e.item_sup_flag == "C" || (e.item_stock != "1" && e.combine_sta == "1" || e.item_stock != "1" && e.combine_sta == "P") || (e.item_stock != "1" && itemList4.Contains(e.item_no)));
                itemList = itemList.Where(e => e.sale_flag != "2");
                //商品禁止销售
                bool ret = _dySetSrv.AllowBranchDeliveryHeaderSBuying();
                // Stop-buying items are removed only when the branch delivery setting returns
                // false.
                if (!ret)
                {
                    List<string> stopBuyingList = Repository.t_bd_item_info.Where(i => i.sale_flag == "3").Select(i => i.item_no).ToList();
                    // An empty list adds no filter at all.
                    if (stopBuyingList.Count > 0)
                    {
                        itemList = itemList.Where(e => !stopBuyingList.Contains(e.item_no));
                    }
                }
            }
            else
            {
                // Unlike the other branch, the item_sup_flag "C" items and the combination
                // components are not kept here.
                itemList = itemList.Where(e => e.item_stock == "1" || (e.item_stock != "1" && e.combine_sta == "1" || e.item_stock != "1" && e.combine_sta == "P"));

                itemList = itemList.Where(e => e.sale_flag != "2");
                bool ret = _dySetSrv.AllowBranchDeliveryHeaderSBuying();
                if (!ret)
                {
                    List<string> stopBuyingList = Repository.t_bd_item_info.Where(i => i.sale_flag == "3").Select(i => i.item_no).ToList();
                    if (stopBuyingList.Count > 0)
                    {
                        itemList = itemList.Where(e => !stopBuyingList.Contains(e.item_no));
                    }
                }

                // The same component list is built here, but it is applied last to remove those
                // items rather than keep them.
                List<string> itemList4 = (from i in Repository.t_bd_item_info
                                 join c in Repository.t_bd_item_combsplit
                                 on i.item_no equals c.comb_item_no
                                 select new { i, c }
                                  ).Where(i => i.i.combine_sta == "4").Select(c => c.c.item_no).ToList();

                itemList = itemList.Where(e => !itemList4.Contains(e.item_no));
            }

            return itemList;
        }
    }
}
