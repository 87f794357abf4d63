/*
 * Looks up item records whose combine_sta code is 1 through 4, using a repository context opened
 * and disposed within each call. QueryOrders filters by an optional search term, joins each item
 * to its class and returns display-ready rows; QueryItems reports which of the given item numbers
 * exist in those states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ItemComposeAppService
    {
        public IEnumerable<object> QueryOrders(string item_no)
        {
            using (var _collection = new EvmetorRepository())
            {
            var searchState = new string[] { "1", "2", "3", "4" };
            // Rows whose combine_sta falls outside these four codes are never returned, and the
            // same set is used in QueryItems.
            var queryable = _collection.t_bd_item_info.Where(x => searchState.Contains(x.combine_sta));
            if (!string.IsNullOrEmpty(item_no)) {
                // A null or empty term skips this filter and returns every matching item;
                // otherwise the term is matched as a substring of either the name or the number.
                queryable = queryable.Where(x => x.item_name.Contains(item_no) || x.item_no.Contains(item_no));
            }
            // GroupJoin plus DefaultIfEmpty acts as a left join, so items without a matching class
            // still appear. hav_sub counts t_bd_item_combsplit rows whose comb_item_no equals the
            // item number.
            var message = queryable.GroupJoin(_collection.t_bd_item_cls, x => x.item_clsno, b => b.item_clsno, (x, tempb) => new
            {
                x,
                tempb
            }).SelectMany(joined => joined.tempb.DefaultIfEmpty(), (joined, cls) => new
            {
                item_no = joined.x.item_no,
                combine_sta = (joined.x.combine_sta == "1") ? "捆绑商品" : ((joined.x.combine_sta == "2") ? "制单拆分" : ((joined.x.combine_sta == "3") ? "制单组合" : ((joined.x.combine_sta == "4") ? "自动转货" : string.Empty))),
                item_subno = joined.x.item_subno,
                item_name = joined.x.item_name,
                item_subname = joined.x.item_subname,
                price = joined.x.price,
                base_price = joined.x.base_price,
                item_clsname = cls.item_clsname,
                item_clsno = joined.x.item_clsno,
                unit_no = joined.x.unit_no,
                item_size = joined.x.item_size,
                item_rem = joined.x.item_rem,
                hav_sub = (_collection.t_bd_item_combsplit.Count(y => y.comb_item_no == joined.x.item_no) > 0) ? "是" : "否"
            });
            // The query runs here, before the context is released.
            return message.ToList();
            }
        }

        public IEnumerable<string> QueryItems(string[] item_nos)
        {
            using (var _collection = new EvmetorRepository())
            {
            var searchState = new string[] { "1", "2", "3", "4" };
            // ToList runs the query while the context is open, so the later Select projects in
            // memory.
            var message = _collection.t_bd_item_info.Where(x => searchState.Contains(x.combine_sta) && item_nos.Contains(x.item_no)).ToList().Select(x => x.item_no);
            return message;
            }
        }
    }
}
