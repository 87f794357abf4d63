/*
 * Builds the item and detail lists that the stock-out screens pick from and page through. Detail
 * rows come from GetDetailBySql and are sorted and paged in memory. Selectable items come from a
 * raw SQL query that LoadSelectItems picks by category, brand or supplier. That query is filtered
 * by a search-key pattern, cut to rows whose combine_sta is not "8", sorted by SortList and then
 * joined to supplier info. GetExtraWhereSQL supplies a condition fragment that must be appended
 * after an existing condition in a query that uses the aliases ii and bp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 配送出库单
    /// </summary>
    public partial class DOAppService
    {
        /// <summary>
        /// Overrides the base flag so it always reports true for this service.
        /// </summary>
        public override bool ImportChoose
        {
            get { return true; }
        }
        public List<DODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // Rejects a missing sheet number and out-of-range paging values before any query runs.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<DODetailDTO> result = new List<DODetailDTO>();

            var sqlResult = GetDetailBySql(sheetNo);
            if (sqlResult != null && sqlResult.Any())
            {
                result.AddRange(sqlResult);
            }

            // When isDetailsOrderBy is set, rows are grouped by item_supcust first and the
            // requested column sorts within each group, both in the direction given by asc. For
            // example, sort "item_no" with asc false orders by item_supcust descending, then
            // item_no descending.
            if (isDetailsOrderBy)
            {
                var queryableResult = result.AsQueryable();
                List<SortCondition> sortConditions;
                if (asc)
                {
                    sortConditions = new List<SortCondition>();
                    sortConditions.Add(new SortCondition("item_supcust", System.ComponentModel.ListSortDirection.Ascending));
                    // Skips a second key when the caller already asked for item_supcust, so the
                    // same column is not added twice.
                    if (!string.IsNullOrEmpty(sort) && !sort.Equals("item_supcust"))
                    {
                        sortConditions.Add(new SortCondition(sort, System.ComponentModel.ListSortDirection.Ascending));
                    }
                    result = CollectionPropertySorter<DODetailDTO>.GetOrderSource(queryableResult, sortConditions).ToList();
                }
                else
                {
                    sortConditions = new List<SortCondition>();
                    sortConditions.Add(new SortCondition("item_supcust", System.ComponentModel.ListSortDirection.Descending));
                    if (!string.IsNullOrEmpty(sort) && !sort.Equals("item_supcust"))
                    {
                        sortConditions.Add(new SortCondition(sort, System.ComponentModel.ListSortDirection.Descending));
                    }
                    result = CollectionPropertySorter<DODetailDTO>.GetOrderSource(queryableResult, sortConditions).ToList();
                }
            }
            else
            {
                // OrderByDetailDTOList returns a function that takes the sort column, and that
                // returns one that takes the direction.
                result = OrderByDetailDTOList(result)(sort)(asc);
            }

            // Pages start at 1. For example, pageIndex 2 with pageSize 20 skips 20 rows and takes
            // the next 20. Paging applies only when both values are given.
            // total is the count of the list before paging.
            total = result.Count;
            if (pageSize.HasValue && pageIndex.HasValue) result = result.Skip(((pageIndex.Value - 1) * pageSize.Value)).Take(pageSize.Value).ToList();
            return result;
        }

        public List<BranchDTO> FindBrancheWarehouseInSend(Dictionary<string, object> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            total = 0;
            var result = this.QueryBrancheWarehouseInSend(queryParams);
            // An unknown type, or type 3 for an area manager with no branches to list, gives no query.
            if (result == null)
                return new List<BranchDTO>();
            total = result.Count();

            if (pageIndex.HasValue && pageSize.HasValue)
                result = result.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);

            return result.ToList();
        }

        /// <summary>
        /// Left-joins each item to t_bd_supcust_info on main_supcust = supcust_no in memory. Items
        /// keep their incoming order, which preserves the sort that SortList applied. An item with
        /// no match keeps main_supcust as both sup_name and supcust_no. A supplier number that
        /// matches several rows yields one output item per row.
        /// </summary>
        private List<DOItemDTO> Convert2ItemDTO_New(List<DOItemDTO> items)
        {
            var result = items.GroupJoin(Repository.t_bd_supcust_info, item => item.main_supcust, s => s.supcust_no,
                (item, left1) => new { item, left1 }).SelectMany(a => a.left1.DefaultIfEmpty(), (a, p) => new DOItemDTO()
                //Left Join t_bd_supcust_info p on p.supcust_no = a.item.main_supcust
                {
                    item_no = a.item.item_no,
                    item_name = a.item.item_name,
                    item_rem = a.item.item_rem,
                    item_supcust = a.item.item_supcust,
                    item_subno = a.item.item_subno,
                    item_size = a.item.item_size,
                    item_price = a.item.item_price,
                    spec = a.item.purchase_spec,
                    tax = a.item.purchase_tax,
                    unit_no = a.item.unit_no,
                    pro_code1 = a.item.pro_code1,
                    pro_code2 = a.item.pro_code2,
                    pro_code3 = a.item.pro_code3,
                    pro_code4 = a.item.pro_code4,
                    pro_code5 = a.item.pro_code5,
                    pro_code6 = a.item.pro_code6,
                    stock_type = a.item.stock_type,
                    valid_days = a.item.valid_days,
                    price = a.item.price,
                    cost_price = a.item.avg_cost,
                    sale_price = a.item.sale_price,
                    sup_name = p != null ? p.sup_name : a.item.main_supcust,
                    supcust_no = p != null ? p.supcust_no : a.item.main_supcust,
                    item_clsname = a.item.item_clsname,
                    item_clsno = a.item.item_clsno,
                    item_brandname = a.item.item_brandname,
                    stock_qty = a.item.stock_qty,
                    place_no = a.item.place_no,
                    place_name = a.item.place_name,
                    box_conn_qty = a.item.box_conn_qty,
                    build_date = a.item.build_date,
                    vip_price = a.item.vip_price
                });
            return result.ToList();
        }

        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            // Removes items with status '0' and items whose bp.sale_flag is '2'; the leading "
            // and" requires an earlier condition in the host query.
            string wherestr = " and ii.status != '0' and bp.sale_flag != '2'";
            // Also removes any item that is listed as c.item_no in t_bd_item_combsplit under a
            // combined item whose combine_sta is '4'.
            wherestr += "  and NOT exists(SELECT TOP 1 1 from t_bd_item_info i left join t_bd_item_combsplit c on c.comb_item_no = i.item_no WHERE c.item_no = ii.item_no and i.combine_sta = '4'  )    ";
            return wherestr;
        }

        public override List<DOItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<DOItemDTO> result = new List<DOItemDTO>();
            total = 0;
            var itemSql = string.Empty;
            // Picks the SQL builder by tree node type; for any other type itemSql stays empty.
            switch (type)
            {
                case "cls":
                    itemSql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    itemSql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    itemSql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }

            // A missing itemNo becomes "" and a missing isItemExactMatch becomes false.
            var searchKey = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            bool isExactMatch = Convert.ToBoolean(dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false);

            // A key whose trimmed length is 13 and that has no Chinese characters is sent
            // unchanged, with no wildcards, whatever the exact-match flag says.
            if (!string.IsNullOrEmpty(searchKey) && searchKey.Trim().Length == 13 && !SIConverter.IsHasChinese(searchKey))
            {
                //search key之前工传ean13代码查询，所以转为不查询
            }
            else
            {
                if (!isExactMatch)
                {
                    //老数据编号大多是数字，或是条码，导致左模糊时选出数据多是数字大于条码长度的，所以加上%那边模糊查询编号
                    if (!string.IsNullOrEmpty(searchKey) && searchKey.Trim().Length >= 10 && !SIConverter.IsHasChinese(searchKey))
                    {
                        searchKey = searchKey + "%";
                    }
                    else
                    {
                        searchKey = "%" + searchKey + "%";
                    }
                }
            }

            List<DOItemDTO> items = null;
            // The builders' SQL is expected to use @branchno (bound to stockNo) and @itemno (bound
            // to the pattern built above).
            var paramter = new List<SqlParameter>()
            {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", searchKey),
            };
            items = Repository.Database.SqlQuery<DOItemDTO>(itemSql, paramter.ToArray()).ToList();

            // Rows with combine_sta "8" are dropped in memory after the query, before sorting and
            // before the supplier join.
            items = items.FindAll(x => x.combine_sta != "8");
            items = SortList(items, dicQueryParams);
            items = Convert2ItemDTO_New(items);
            if (items != null && items.Count > 0)
            {
                // total counts every row returned here, after the filters and the join.
                total = items.Count;
                result.AddRange(items);
            }

            return result;
        }

        /// <summary>
        /// Sorts in memory by one whitelisted column, chosen from the "sort" entry in
        /// dicQueryParams.
        /// </summary>
        protected override List<DOItemDTO> SortList(List<DOItemDTO> items, Dictionary<string, object> dicQueryParams)
        {
            string sort;
            Func<DOItemDTO, object> SortedComparer = null;
            // Without a "sort" entry the list is ordered by item_no ascending.
            if (dicQueryParams.ContainsKey("sort"))
            {
                // A null sort value, or any name not listed below, falls back to item_no.
                sort = Convert.ToString(dicQueryParams["sort"] == null ? "item_no" : dicQueryParams["sort"]);
                // The "order" value must be null or an object with ToObject<string>(). Only the
                // exact text "asc" sorts ascending. Null, "desc" or any other value sorts
                // descending.
                string Ordtype = dicQueryParams["order"] == null ? "" : ((dynamic)dicQueryParams["order"]).ToObject<string>();
                bool Asc = Ordtype == "asc";
                switch (sort)
                {
                    case "item_no":
                        SortedComparer = e => e.item_no;
                        break;

                    case "item_subno":
                        SortedComparer = e => e.item_subno;
                        break;

                    case "item_name":
                        SortedComparer = e => e.item_name;
                        break;

                    case "unit_no":
                        SortedComparer = e => e.unit_no;
                        break;

                    case "item_size":
                        SortedComparer = e => e.item_size;
                        break;

                    case "item_rem":
                        SortedComparer = e => e.item_rem;
                        break;

                    case "price":
                        SortedComparer = e => e.price;
                        break;

                    case "sale_price":
                        SortedComparer = e => e.sale_price;
                        break;

                    case "stock_qty":
                        SortedComparer = e => e.stock_qty;
                        break;

                    default:
                        SortedComparer = e => e.item_no;
                        break;
                }

                // OrderBy and OrderByDescending are stable, so rows with equal keys keep the order
                // the query returned them in.
                if (Asc)
                    items = items.OrderBy(SortedComparer).ToList();
                else
                    items = items.OrderByDescending(SortedComparer).ToList();
            }
            else
            {
                SortedComparer = e => e.item_no;
                items = items.OrderBy(SortedComparer).ToList();
            }

            return items;
        }
    }
}
