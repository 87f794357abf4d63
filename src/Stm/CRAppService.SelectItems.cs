/*
 * Builds the goods lists a stock-count screen offers for picking items. LoadSelectItems chooses a
 * base query by category, brand or supplier, caps it when no paging is requested, removes
 * duplicates and converts the rows to DTOs. It then sorts them in memory by the requested column
 * and cuts one page. The out total is the distinct count before paging, or the returned list's
 * length when unpaged. A separate helper narrows the full item query by a typed item number for
 * the pop-up search.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存盘点（按库存盘点）应用服务
    /// </summary>
    public partial class CRAppService

    {
        //根据开窗输入的货号匹配查询
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo)
        {
            // An empty itemNo returns this base query unfiltered.
            var query = GetAllQueryableItems(stockNo, curOperId);
            if (!string.IsNullOrEmpty(itemNo))
            {
                // A row matches if the typed text appears anywhere in any of six fields, so "123"
                // finds an item whose barcode merely contains 123.
                query = query.Where(i => i.item_no.Contains(itemNo)
                || i.item_subno.Contains(itemNo)
                || i.item_supcust.Contains(itemNo)
                || i.item_rem.Contains(itemNo)
                || i.item_barcode.Contains(itemNo)
                || i.item_name.Contains(itemNo));
            }
            return query;
        }

        /// <summary>
        /// 根据输入的查询条件，查询单据货品列表
        /// </summary>
        public virtual List<CRItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams,
            string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize,
            out int total)
        {
            List<CRItemDTO> items = new List<CRItemDTO>();
            total = 0;

            IQueryable<InnerItemInfo> queryItems = null;

            // The type string picks the filter: "cls" for category, "brand" or "supply"; any other
            // value leaves queryItems null.
            switch (type)
            {
                case "cls":
                    queryItems = GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    queryItems = GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    queryItems = GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                default:
                    break;
            };

            // Unpaged requests are capped at 200 rows, or at the system value "pop_pagesize_set"
            // when it parses as an integer (for example "50" keeps the first 50 by item_no). The
            // cap is applied before deduplication.
            if (!(pageIndex.HasValue && pageSize.HasValue))
            {
                int takeCount = 200;

                int parsedCount;
                if (Int32.TryParse(base.sysSetSrv.GetSystemValByVarId("pop_pagesize_set"), out parsedCount))
                    takeCount = parsedCount;
                queryItems = queryItems.OrderBy(i => i.item_no).Take(takeCount);
            }

            var disQueryItems = DistinctQueryableItems(queryItems);

            //判断是否存在分页参数,分页参数可能只需要货品列表总数信息，不需要返回具体的货品列表（如多选货品取消之后需要重新获取货品列表总数）
            var resultDisQueryItems = disQueryItems;
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Counting here covers every distinct match, not just one page, so the caller can
                // compute the page count.
                total = disQueryItems.Count();
                // Rows are ordered by item_no here; paging is applied after sorting below.
                resultDisQueryItems = disQueryItems.OrderBy(i => i.item_no);
            }

            //转换为DTO类型
            var data = Convert2ItemDTO(resultDisQueryItems);

            #region 排序
            // Sorting happens in memory on the converted list, before paging is applied.
            if (dicQueryParams.ContainsKey("sort"))
            {
                //要排序的字段名
                string sortColumn = (dicQueryParams["sort"] == null ? "item_no" : Convert.ToString(dicQueryParams["sort"]));
                //是否是升序
                dynamic order = dicQueryParams["order"] == null ? "" : ((dynamic)dicQueryParams["order"]).ToObject<string>();
                // Any order value other than exactly "asc", including an empty one, gives a
                // descending sort. A null sort value falls back to item_no.
                bool isAsc = order == "asc";
                if (!string.IsNullOrEmpty(sortColumn))
                {
                    switch (sortColumn)
                    {
                        case "item_no":
                            data = isAsc ? data.OrderBy(e => e.item_no).ToList() : data.OrderByDescending(e => e.item_no).ToList();
                            break;
                        case "item_subno":
                            data = isAsc ? data.OrderBy(e => e.item_subno).ToList() : data.OrderByDescending(e => e.item_subno).ToList();
                            break;
                        case "item_name":
                            data = isAsc ? data.OrderBy(e => e.item_name).ToList() : data.OrderByDescending(e => e.item_name).ToList();
                            break;
                        case "unit_no":
                            data = isAsc ? data.OrderBy(e => e.unit_no).ToList() : data.OrderByDescending(e => e.unit_no).ToList();
                            break;
                        case "item_size":
                            data = isAsc ? data.OrderBy(e => e.item_size).ToList() : data.OrderByDescending(e => e.item_size).ToList();
                            break;
                        case "item_rem":
                            data = isAsc ? data.OrderBy(e => e.item_rem).ToList() : data.OrderByDescending(e => e.item_rem).ToList();
                            break;
                        case "price":
                            data = isAsc ? data.OrderBy(e => e.price).ToList() : data.OrderByDescending(e => e.price).ToList();
                            break;
                        case "stock_qty":
                            data = isAsc ? data.OrderBy(e => e.stock_qty).ToList() : data.OrderByDescending(e => e.stock_qty).ToList();
                            break;
                        default:
                            // Unrecognised column names sort by item_no.
                            data = isAsc ? data.OrderBy(e => e.item_no).ToList() : data.OrderByDescending(e => e.item_no).ToList();
                            break;
                    }
                }
            }
            #endregion

            if (pageSize.HasValue && pageIndex.HasValue)
            {
                // Paging is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and returns rows
                // 41 to 60.
                data = data.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
            }
            else
            {
                // Without paging, the total is the length of the capped, deduplicated list, so it
                // never exceeds the cap.
                total = data == null ? 0 : data.Count;
            }


            // items starts empty, so callers get an empty list rather than null when nothing
            // matches.
            if (data != null && data.Count > 0)
                items.AddRange(data);

            return items;
        }


        protected virtual IQueryable<InnerItemInfo> GetItemsByClsNo(string id, string stockNo, Dictionary<string, object> dicQueryParams,
            string curOperId, string curBranchNo)
        {
            // Starts from the shared base filter on stock, query parameters, operator and branch,
            // then narrows it by category.
            var query = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            // A blank or whitespace-only id keeps every category. Otherwise this is a prefix
            // match: id "01" keeps a row with item_clsno "0102" and drops one with "0201".
            if (!string.IsNullOrEmpty(id.Trim()))
                query = query.Where(i => i.item_clsno.Substring(0, id.Length) == id);
            return query;
        }
    }
}
