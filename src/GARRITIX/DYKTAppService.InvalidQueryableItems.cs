/*
 * Finds the items in a query that count as invalid and builds an HTML-style message that lists
 * them by group. It first loads the item numbers that are components of combined items with
 * combine_sta "4". A configuration setting then decides whether sale_flag "3" items are rejected
 * alongside sale_flag "2" items and those components. The matches are read once and sorted into
 * three builders, which are trimmed and joined into msg.
 */
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService
    {
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            IQueryable<InnerItemInfo> query = items;
            // ToList loads the component item numbers into memory, so the later Contains checks
            // each item against this list of t_bd_item_combsplit numbers.
            var combData = new
            {
                itemList = (from i in this.Repository.t_bd_item_info
                            join c in this.Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                            where i.combine_sta == "4"
                            select c.item_no).ToList()
            };
            var config = _dySetSrv.AllowBranchDeliveryHeaderSBuying();
            // With the setting off, stopped items (sale_flag "3") are rejected too; with it on,
            // only sale_flag "2" items and component items are.
            if (!config)
            {
                query = query.Where(e => e.sale_flag == "2" || e.sale_flag == "3" || combData.itemList.Contains(e.item_no));
            }
            else
            {
                query = query.Where(e => e.sale_flag == "2" || combData.itemList.Contains(e.item_no));
            }
            var invalidItems = query.ToList();
            if (invalidItems.Count <= 0)
            {
                // When no item matches, msg is left empty.
                msg = string.Empty;
            }
            else
            {
                var eliminatedItems = new StringBuilder();
                var stoppedItems = new StringBuilder();
                var componentItems = new StringBuilder();
                msg = string.Empty;
                // Each item is grouped by sale_flag first, so a component item whose sale_flag is
                // "2" or "3" is listed only under that flag's heading.
                invalidItems.ForEach(delegate (InnerItemInfo info)
                {
                    if (info.sale_flag == "2")
                    {
                        // The heading is written only before a group's first item, and each item
                        // adds its number and a comma, so items A and B give "heading A,B,".
                        if (eliminatedItems.Length == 0)
                        {
                            eliminatedItems.Append("<br>已淘汰：");
                        }
                        eliminatedItems.Append(string.Format("{0},", info.item_no));
                    }
                    else if (info.sale_flag == "3")
                    {
                        if (stoppedItems.Length == 0)
                        {
                            stoppedItems.Append("<br>已停购：");
                        }
                        stoppedItems.Append(string.Format("{0},", info.item_no));
                    }
                    else
                    {
                        if (componentItems.Length == 0)
                        {
                            componentItems.Append("<br>自动转换的成分商品：");
                        }
                        componentItems.Append(string.Format("{0},", info.item_no));
                    }
                });
                // The trailing comma is removed and a full stop added; groups always appear as
                // components, then stopped, then eliminated, whatever the input order.
                if (componentItems.Length > 0)
                {
                    componentItems = componentItems.Remove(componentItems.Length - 1, 1);
                    msg = msg + componentItems.ToString() + "。";
                }
                if (stoppedItems.Length > 0)
                {
                    stoppedItems = stoppedItems.Remove(stoppedItems.Length - 1, 1);
                    msg = msg + stoppedItems.ToString() + "。";
                }
                if (eliminatedItems.Length > 0)
                {
                    eliminatedItems = eliminatedItems.Remove(eliminatedItems.Length - 1, 1);
                    msg = msg + eliminatedItems.ToString() + "。";
                }
            }
            return true;
        }
    }
}
