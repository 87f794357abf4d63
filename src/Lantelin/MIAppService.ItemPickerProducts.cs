/*
 * Returns one page of items that match a text search, keeps only certain status and combine_sta
 * codes, and fills each resulting row with prices for the branch. The repository pages first, and
 * the filter and pricing then run on that page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Infrastructure;

using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MIAppService
    {
        public List<MIDetailDTO> QuerySheetNoList(string type, string tradeType, string branchNo, string query,
                             string operId, int? pageIndex, int? pageSize, out int total)
        {
            var result = new List<MIDetailDTO>();

            var listQuery = new List<System.Linq.Expressions.Expression<Func<t_bd_item_info, bool>>>();

            // An empty or whitespace-only query adds no condition, so every item is paged.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                listQuery.Add(e => e.item_no.Contains(query.Trim()) || e.item_subno.Contains(query.Trim()) || e.item_name.Contains(query.Trim()));

            }


            // Paging and total are computed before the filter below, so a page can hold fewer than
            // pageSize rows.
            var list = this.Repository.Query<t_bd_item_info, String>(listQuery, p => p.item_no, false, pageIndex, pageSize, out total);

            // Rows with status "2" are dropped, and a null status is treated as empty so it
            // passes.
            IQueryable<MIDetailDTO> listDto = list.Where(e => (e.status ?? "") != "2" && (e.combine_sta == "9" || e.combine_sta == "6" || e.combine_sta == "7")).Select(e => new MIDetailDTO
            {
                item_no = e.item_no,
                item_name = e.item_name,
                item_subno = e.item_subno,
                item_size = e.item_size,
                stock_type = e.stock_type,
                day_clean = e.day_clean,
                combine_sta=e.combine_sta
            });

            // Prices are requested for every item on the page, including rows the filter removed.
            var priceLst = _priceSrv.GetItemPriceBase(list.Select(p => p.item_no).ToList(), branchNo, "0");


            var ret = listDto.ToList();
            ret.ForEach(item => FillItemPrice(item, priceLst));
            result.AddRange(ret);

            return result;
        }
    }


}
