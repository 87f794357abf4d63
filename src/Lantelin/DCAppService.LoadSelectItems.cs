/*
 * Builds item lists for selection pickers from a stock's item queries.
 * GetLikeQueryableItemsWithItemNameQuery narrows a base query by a substring across six text
 * fields. LoadSelectItems picks a base query by category, brand or supplier and applies fixed
 * status filters. It then either caps the result by a system setting or, when both paging values
 * are given, loads every matching row, sorts it in memory and returns one page. In both modes
 * total reports how many rows were loaded before any page is cut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {
        #region 商品明细带商品名称查询

        /// <summary>
        /// 按货号、商品名查询，返回商品
        /// </summary>
        /// <param name="stockNo">仓号</param>
        /// <param name="curOperId"></param>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo)
        {
            // The base query comes from GetAllQueryableItems; this method only adds the text
            // filter and leaves running the query to the caller.
            IQueryable<InnerItemInfo> queryable = GetAllQueryableItems(stockNo, curOperId);

            // A null or empty itemNo skips filtering, so every row of the base query is returned.
            if (!string.IsNullOrEmpty(itemNo))
            {
                // A row matches if any of the six fields contains itemNo as a substring, so "12"
                // matches item number "A123" as well as a name containing "12".
                queryable = queryable.Where(i => i.item_no.Contains(itemNo)
                                    || i.item_subno.Contains(itemNo)
                                    || i.item_supcust.Contains(itemNo)
                                    || i.item_rem.Contains(itemNo)
                                    || i.item_barcode.Contains(itemNo)
                                    || i.item_name.Contains(itemNo));
            }

            return queryable;
        }
        #endregion

        /// <summary>
        /// 加载采购入库单下选择框的商品
        /// </summary>
        /// <param name="type">cls 商品类别包含下级; brand 品牌; supply 供应商</param>
        /// <param name="id">类别编号，供应商编号等</param>
        /// <param name="stockNo">仓号</param>
        /// <param name="dicQueryParams">类别下商品筛选</param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public virtual List<DCItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            // dic is the returned list; it stays empty if nothing matches.
            List<DCItemDTO> dic = new List<DCItemDTO>();
            total = 0;
            IQueryable<InnerItemInfo> db = null;
            // type must be "cls", "brand" or "supply"; no other value assigns db, and the Where
            // below needs a query.
            switch (type)
            {
                case "cls":
                    db = GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    db = GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    db = GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }


            // Keeps only rows whose day_clean is "1" or "2", whose status is not "2" and whose
            // combine_sta is neither "8" nor "9"; any other narrowing comes from the selected base
            // query.
            db = db.Where(x => (x.day_clean == "1" || x.day_clean == "2") && (x.status != "2")
                && (x.combine_sta != "8" && x.combine_sta != "9"));

            // Without both paging values the query is capped instead of paged; supplying only one
            // of them still takes this branch.
            if (!pageIndex.HasValue || !pageSize.HasValue)
            {

                //总数限制功能组
                int count = 200;
                // The cap comes from the pop_pagesize_set system value. A missing or non-numeric
                // value falls back to 200, because TryParse leaves count at 0 when it fails.
                if (!int.TryParse(base.sysSetSrv.GetSystemValByVarId("pop_pagesize_set", null, true), out count))
                {
                    count = 200;
                }
                // The cap is taken after the status filter above.
                db = db.OrderBy(r => r.item_no).Take(count);
            }

            // The query runs here; in paged mode this loads every matching row, since paging is
            // done in memory later.
            var result = db.ToList();

            IEnumerable<InnerItemInfo> resultdb = result;

            List<InnerItemInfo> fiItem = resultdb.ToList();

            if (pageSize.HasValue && pageIndex.HasValue)
            {
                // total counts all loaded rows before the page is cut, so a pager can show the
                // full number of matches.
                total = fiItem.Count();
                // Rows are ordered by item_no here; paging is applied after sorting below.
                fiItem = fiItem.OrderBy(x => x.item_no).ToList();
            }

            // Sorting and paging below work on the converted DTOs rather than on the entity rows.
            var tempList = Convert2ItemDTO_New(fiItem);  //商品列表
            #region 排序
            // Sorting reorders all loaded rows, before paging is applied.
            if (dicQueryParams.ContainsKey("sort"))
            {
                // dicQueryParams must not be null. A null sort value falls back to item_no, while
                // an empty string skips the switch below and leaves the converted order.
                string childcondition = ((dynamic)dicQueryParams["sort"]) != null ? Convert.ToString((dynamic)dicQueryParams["sort"]) : "item_no";
                string ordername = childcondition;
                dynamic order = "";
                // When "sort" is present, "order" must also be a key, because the indexer is read
                // without a check.
                if (((dynamic)dicQueryParams["order"]) != null)
                {
                    order = ((dynamic)dicQueryParams["order"]).ToObject<string>();
                }
                // Only an order of exactly "asc" sorts ascending; "desc", any other value or a
                // null order sorts descending. For example, sort "price" with order "desc" lists
                // the highest price first.
                bool ordertype = order == "asc";
                if (!string.IsNullOrEmpty(ordername))
                {
                    switch (ordername)
                    {
                        case "item_no":
                            if (ordertype)
                                tempList = tempList.OrderBy(e => e.item_no).ToList();
                            else
                                tempList = tempList.OrderByDescending(e => e.item_no).ToList();
                            break;
                        case "item_subno":
                            if (ordertype)
                                tempList = tempList.OrderBy(e => e.item_subno).ToList();
                            else
                                tempList = tempList.OrderByDescending(e => e.item_subno).ToList();
                            break;
                        case "item_name":
                            if (ordertype)
                                tempList = tempList.OrderBy(e => e.item_name).ToList();
                            else
                                tempList = tempList.OrderByDescending(e => e.item_name).ToList();
                            break;
                        case "unit_no":
                            if (ordertype)
                                tempList = tempList.OrderBy(e => e.unit_no).ToList();
                            else
                                tempList = tempList.OrderByDescending(e => e.unit_no).ToList();
                            break;
                        case "item_size":
                            if (ordertype)
                                tempList = tempList.OrderBy(e => e.item_size).ToList();
                            else
                                tempList = tempList.OrderByDescending(e => e.item_size).ToList();
                            break;
                        case "item_rem":
                            if (ordertype)
                                tempList = tempList.OrderBy(e => e.item_rem).ToList();
                            else
                                tempList = tempList.OrderByDescending(e => e.item_rem).ToList();
                            break;

                        case "price":
                            if (ordertype)
                                tempList = tempList.OrderBy(e => e.price).ToList();
                            else
                                tempList = tempList.OrderByDescending(e => e.price).ToList();
                            break;
                        case "stock_qty":
                            if (ordertype)
                                tempList = tempList.OrderBy(e => e.stock_qty).ToList();
                            else
                                tempList = tempList.OrderByDescending(e => e.stock_qty).ToList();
                            break;
                        // An unknown sort name falls back to item_no in the requested direction.
                        default:
                            if (ordertype)
                                tempList = tempList.OrderBy(e => e.item_no).ToList();
                            else
                                tempList = tempList.OrderByDescending(e => e.item_no).ToList();
                            break;
                    }
                }
            }
            #endregion

            if (pageSize.HasValue && pageIndex.HasValue)
            {
                // Paging runs in memory over all sorted rows. pageIndex is 1-based, so pageSize 20
                // and pageIndex 3 skip 40 rows and return rows 41 to 60.
                if (tempList != null)
                {
                    // A pageIndex of 0 or less gives a negative skip, which LINQ treats as 0, so
                    // the first page is returned.
                    tempList = tempList.Skip((pageSize.Value) * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
                }
            }
            else
            {
                // In capped mode total is the loaded count, so it never exceeds the cap.
                total = tempList != null ? tempList.Count : 0;
            }

            // A null or empty list leaves dic empty, so the caller gets an empty list rather than
            // null.
            if (tempList != null && tempList.Count > 0)
            {
                dic.AddRange(tempList);
            }
            return dic;
        }
    }

}
