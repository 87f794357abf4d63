/*
 * Searches item records by a text fragment, keeps combined items of two kinds that are not in
 * status "2", and fills in each one's prices from the price service for a branch. Paging happens
 * in the repository before filtering, and the price lookup runs over the whole fetched page.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.AutoMapper;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
	public partial class MCAppService
    {
		

        public List<MIDetailDTO> QuerySheetNoList(string type, string tradeType, string branchNo, string query, string operId, int? pageIndex, int? pageSize, out int total)
        {
            var result = new List<MIDetailDTO>();
            var conditions = new List<System.Linq.Expressions.Expression<Func<t_bd_item_info, bool>>>();
            // query must not be null; a blank or whitespace-only value adds no condition, so every
            // item is paged.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                //模糊
                conditions.Add(m =>
                    m.item_no.Contains(query.Trim()) || m.item_subno.Contains(query.Trim())
                    || m.item_name.Contains(query.Trim())
                    );
            }
           
            var sheets = this.Repository.Query<t_bd_item_info, string>(conditions, m => m.item_no, false, pageIndex, pageSize, out total);
            // A null status counts as empty and passes; only combine_sta "6" or "7" survives.
            var r = sheets.Where(i => "2".Equals((i.status ?? "")) == false 
                                     && 
                                     (i.combine_sta == "6" || i.combine_sta == "7"));
            var objs = r.Select(i => new MIDetailDTO()
            {
                item_no = i.item_no,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                stock_type = i.stock_type,
                day_clean = i.day_clean,
                combine_sta = i.combine_sta
            });

            var priceLst = _priceSrv.GetItemPriceBase(sheets.Select(p => p.item_no).ToList()
                       , branchNo, "0");

            var listResult = objs.ToList();
            listResult.ForEach(p =>
            {

                // Single throws if an item has no price entry or more than one. Settle price adds
                // svalue to price, e.g. 10 + 2 gives 12; buy and vip price both take price.
                p.buy_price = priceLst.Single(t => t.item_no == p.item_no).price. price;
                p.settle_price = priceLst.Single(t => t.item_no == p.item_no).price. price + priceLst.Single(t => t.item_no == p.item_no).price .svalue;
                p.vip_price = priceLst.Single(t => t.item_no == p.item_no).price .price;
            });
            result.AddRange(listResult);
            // Replaces the repository's total with the number of rows returned after filtering.
            total = result.Count;
            return result;
        }
		

    }
}
