using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// The item layer of the business sheets: an item typed, scanned, picked from a list or
    /// imported is looked up among the items of the branch (BaseAppService.GetAllQueryableItems,
    /// or the SQL item query below), checked, priced and turned into an item or line DTO.
    /// </summary>
    public abstract partial class BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>
    {
        #region 商品过滤条件

        /// <summary>
        /// The conditions every lookup shares: retired items (sale_flag "2") take part in no
        /// business.
        /// </summary>
        protected virtual List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return new List<Expression<Func<InnerItemInfo, bool>>>
            {
                t => t.sale_flag != ItemFlags.ELIMINATED
            };
        }

        /// <summary>扫码查询商品的条件。</summary>
        protected virtual List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>录入商品编码时的条件。</summary>
        protected virtual List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>导入商品时的条件。</summary>
        protected virtual List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>选择商品（列表）时的条件。</summary>
        protected virtual List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        private static IQueryable<InnerItemInfo> ApplyWheres(IQueryable<InnerItemInfo> items, List<Expression<Func<InnerItemInfo, bool>>> wheres)
        {
            if (wheres != null)
            {
                foreach (Expression<Func<InnerItemInfo, bool>> where in wheres)
                    items = items.Where(where);
            }
            return items;
        }

        #endregion

        #region 商品查询

        /// <summary>
        /// The items whose code, own code (item_subno), article number, remark, barcode or name
        /// contains the text; with exactMatch the column must equal it. Blank text gives all.
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            return MatchText(GetAllQueryableItems(stockNo, curOperId), itemNo, exactMatch);
        }

        /// <summary>GetLikeQueryableItems over the items with their place at the branch.</summary>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameAndPlaceQuery(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            return MatchText(GetAllQueryableItemsWithPlaces(stockNo, curOperId), itemNo, exactMatch);
        }

        /// <summary>The items whose codes or name contain the text (never exact).</summary>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo)
        {
            return MatchText(GetAllQueryableItems(stockNo, curOperId), itemNo, false);
        }

        private static IQueryable<InnerItemInfo> MatchText(IQueryable<InnerItemInfo> items, string itemNo, bool exactMatch)
        {
            string text = string.IsNullOrWhiteSpace(itemNo) ? string.Empty : itemNo.Trim();
            if (text.Length == 0)
                return items;
            if (exactMatch)
            {
                return items.Where(i => i.item_no == text
                                        || i.item_subno == text
                                        || i.item_supcust == text
                                        || i.item_rem == text
                                        || i.item_barcode == text
                                        || i.item_name == text);
            }
            return items.Where(i => i.item_no.Contains(text)
                                    || (i.item_subno != null && i.item_subno.Contains(text))
                                    || (i.item_supcust != null && i.item_supcust.Contains(text))
                                    || (i.item_rem != null && i.item_rem.Contains(text))
                                    || (i.item_barcode != null && i.item_barcode.Contains(text))
                                    || (i.item_name != null && i.item_name.Contains(text)));
        }

        /// <summary>
        /// The items one of whose codes (item_no, item_subno, article number, remark, barcode) is
        /// in the list; an empty list gives all (the batch add of items).
        /// </summary>
        protected IQueryable<InnerItemInfo> GetInQueryableItems(string stockNo, string curOperId, List<string> lstItemNo)
        {
            return MatchCodes(GetAllQueryableItems(stockNo, curOperId), lstItemNo);
        }

        /// <summary>GetInQueryableItems over the items with their place at the branch.</summary>
        protected IQueryable<InnerItemInfo> GetInQueryableItemsWithPlaces(string stockNo, string curOperId, List<string> lstItemNo)
        {
            return MatchCodes(GetAllQueryableItemsWithPlaces(stockNo, curOperId), lstItemNo);
        }

        private static IQueryable<InnerItemInfo> MatchCodes(IQueryable<InnerItemInfo> items, List<string> lstItemNo)
        {
            if (lstItemNo == null || lstItemNo.Count == 0)
                return items;
            List<string> codes = lstItemNo.Where(c => c != null).Select(c => c.Trim()).Distinct().ToList();
            return items.Where(i => codes.Contains(i.item_no) || codes.Contains(i.item_subno) || codes.Contains(i.item_supcust)
                                    || codes.Contains(i.item_rem) || codes.Contains(i.item_barcode));
        }

        /// <summary>The items that may take part in business: not retired (sale_flag "2").</summary>
        protected virtual IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            return items.Where(e => e.sale_flag != ItemFlags.ELIMINATED);
        }

        /// <summary>
        /// Lists the items of the query that are stopped ("1") or retired ("2") in msg, by kind
        /// ("&lt;br&gt;已停售：A,B。&lt;br&gt;已淘汰：C。"); msg stays empty when there is none. The check itself
        /// always passes: the message only informs.
        /// </summary>
        protected virtual bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            msg = string.Empty;
            List<InnerItemInfo> invalid = items.Where(e => e.sale_flag == "1" || e.sale_flag == ItemFlags.ELIMINATED).ToList();
            List<string> stopped = invalid.Where(e => e.sale_flag == "1").Select(e => e.item_no).Distinct().ToList();
            List<string> retired = invalid.Where(e => e.sale_flag == ItemFlags.ELIMINATED).Select(e => e.item_no).Distinct().ToList();
            if (stopped.Count > 0)
                msg += "<br>已停售：" + string.Join(",", stopped) + "。";
            if (retired.Count > 0)
                msg += "<br>已淘汰：" + string.Join(",", retired) + "。";
            return true;
        }

        /// <summary>The items kept after a lookup: not retired, and stock-managed or a bundle.</summary>
        protected virtual List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            return items.Where(e => e.sale_flag != ItemFlags.ELIMINATED && (e.item_stock == ItemFlags.ENABLE || e.combine_sta == ItemFlags.IS_BUNDLING)).ToList();
        }

        /// <summary>A retired item (sale_flag "2") can take part in no business.</summary>
        protected virtual bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.sale_flag == ItemFlags.ELIMINATED)
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the rows a lookup found for the typed code. None: 0 and msg says the item is
        /// unknown. Rows of one item: that item is checked (CheckItemIsValid) and, when valid,
        /// validItems holds its first row and 1 is returned. Rows of several items: validItems
        /// holds the valid rows (GetValidItems) and the number of items found is returned, for
        /// the user to choose.
        /// </summary>
        protected virtual int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            items = items ?? new List<InnerItemInfo>();
            if (items.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            List<DistinctInnerItemInfo> distinct = DistinctQueryableItems(items);
            if (distinct.Count == 1)
            {
                if (!CheckItemIsValid(distinct[0], ref msg))
                    return 0;
                validItems.Add(items.First());
                return 1;
            }
            validItems = GetValidItems(items);
            if (validItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            return DistinctQueryableItems(validItems).Count;
        }

        /// <summary>ValidateItems for the sheets that check the rows against a stock branch too; the base rules need none.</summary>
        protected virtual int ValidateItems(List<InnerItemInfo> items, string itemNo, string stockNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            return ValidateItems(items, itemNo, out validItems, ref msg);
        }

        /// <summary>One row per item: the rows of an item's barcodes and places merged (the first kept).</summary>
        protected virtual List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            return (items ?? new List<InnerItemInfo>()).Select(i => (DistinctInnerItemInfo)i).Distinct(new InnerItemInfoComparer()).ToList();
        }

        /// <summary>
        /// The row the typed code names: by item code, then own code, article number, remark and
        /// barcode, then through the barcode list given; null when none matches.
        /// </summary>
        protected virtual InnerItemInfo GetFirstItem(string itemNo, List<InnerItemInfo> items, List<t_bd_item_barcode> lstBarcode = null)
        {
            if (items == null || itemNo == null)
                return null;
            string code = itemNo.Trim();
            InnerItemInfo item = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == code)
                ?? items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == code)
                ?? items.FirstOrDefault(p => p.item_supcust != null && p.item_supcust.Trim() == code)
                ?? items.FirstOrDefault(p => p.item_rem != null && p.item_rem.Trim() == code)
                ?? items.FirstOrDefault(p => p.item_barcode != null && p.item_barcode.Trim() == code);
            if (item == null && lstBarcode != null)
            {
                t_bd_item_barcode barcode = lstBarcode.FirstOrDefault(b => b.item_barcode != null && b.item_barcode.Trim() == code);
                if (barcode != null)
                    item = items.FirstOrDefault(p => p.item_no == barcode.item_no);
            }
            return item;
        }

        /// <summary>
        /// The line the code names among lines already built: by item code, then the barcode the
        /// line carries, then through the barcode list given; null when none matches.
        /// </summary>
        protected virtual TDetailDTO GetFirstItem(string itemNo, List<TDetailDTO> items, List<t_bd_item_barcode> lstBarcode = null)
        {
            if (items == null || itemNo == null)
                return null;
            string code = itemNo.Trim();
            TDetailDTO line = items.FirstOrDefault(i => i.item_no != null && i.item_no.Trim() == code)
                ?? items.FirstOrDefault(i => (i.barcode != null && i.barcode.Trim() == code) || (i.item_barcode != null && i.item_barcode.Trim() == code));
            if (line == null && lstBarcode != null)
            {
                t_bd_item_barcode barcode = lstBarcode.FirstOrDefault(b => (b.item_barcode != null && b.item_barcode.Trim() == code) || (b.barcode != null && b.barcode.Trim() == code));
                if (barcode != null)
                    line = items.FirstOrDefault(i => i.item_no == barcode.item_no);
            }
            return line;
        }

        /// <summary>
        /// One row per item for a query of item rows (the first row of each item), as a query
        /// over the rows read, so that the caller counts, orders and pages the items.
        /// </summary>
        protected IQueryable<DistinctInnerItemInfo> DistinctQueryableItems(IQueryable<InnerItemInfo> items)
        {
            return DistinctQueryableItems(items.ToList()).AsQueryable();
        }

        /// <summary>
        /// The item type picked when a code matches items of several types, leaving out the types
        /// of the filter: ordinary ("0") first, then split ("2"), automatic conversion ("4") and
        /// "5"; "0" when none of them is left.
        /// </summary>
        public virtual string GetAutoSelectedItem(string itemNoType, List<InnerItemInfo> items)
        {
            string filter = itemNoType ?? string.Empty;
            List<string> types = (items ?? new List<InnerItemInfo>())
                .Where(i => i.combine_sta != null && !filter.Contains(i.combine_sta))
                .Select(i => i.combine_sta).Distinct().ToList();
            foreach (string type in new[] { "0", "2", "4", "5" })
            {
                if (types.Contains(type))
                    return type;
            }
            return "0";
        }

        /// <summary>商品类型的名称, comma-joined, for the codes contained in the text ("13": 捆绑商品,制单组合).</summary>
        public string GetItemNoTypeDesc(string itemNoTypes)
        {
            var names = new List<string>();
            if (!string.IsNullOrEmpty(itemNoTypes))
            {
                if (itemNoTypes.Contains("0")) names.Add("普通商品");
                if (itemNoTypes.Contains("1")) names.Add("捆绑商品");
                if (itemNoTypes.Contains("2")) names.Add("制单拆分");
                if (itemNoTypes.Contains("3")) names.Add("制单组合");
                if (itemNoTypes.Contains("4")) names.Add("自动转货");
                if (itemNoTypes.Contains("A")) names.Add("混售商品");
            }
            return string.Join(",", names);
        }

        #endregion

        #region 录入商品

        /// <summary>
        /// 录入商品编码: looks the typed code (queryParams itemNo; a scale label is read first) up
        /// among the branch's items, by place when requirePlace is set and exactly when
        /// isItemExactMatch is. Returns 0 with the reason in msg when nothing usable is found, 1
        /// with itemDTO priced and filled when one item is found, or the number of items found
        /// (itemDTO null) for the user to choose.
        /// </summary>
        public virtual int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out TItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            queryParams = queryParams ?? new Dictionary<string, object>();
            string itemNo = QueryValue(queryParams, "itemNo");
            string filterItemNoType = QueryValue(queryParams, "filterItemNoType");
            bool byPlace = !string.IsNullOrEmpty(QueryValue(queryParams, "requirePlace"));
            bool exactMatch = SIConverter.TryBool(QueryValue(queryParams, "isItemExactMatch"));

            ScaleLabelCode fresh = ReadScaleLabelCode(itemNo);
            if (fresh.IsFresh)
                itemNo = fresh.ItemNo;

            IQueryable<InnerItemInfo> query = byPlace
                ? GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, exactMatch)
                : GetLikeQueryableItems(stockNo, curOperId, itemNo, exactMatch);
            query = ApplyWheres(query, CreateOnItemEnterWhereExpr(queryParams));
            List<InnerItemInfo> items = query.Take(PopPageSize(queryParams)).ToList();
            if (!string.IsNullOrEmpty(filterItemNoType) && items.Count > 0)
            {
                items = items.Where(i => i.combine_sta == null || !filterItemNoType.Contains(i.combine_sta)).ToList();
                if (items.Count == 0)
                {
                    string typeDesc = GetItemNoTypeDesc(filterItemNoType);
                    msg = string.Format("该商品【{0}】属于【{1}】,不允许{1}发生业务！", itemNo, typeDesc);
                    return 0;
                }
            }

            List<InnerItemInfo> validItems;
            if (ValidateItems(items, itemNo, out validItems, ref msg) == 0)
                return 0;
            List<DistinctInnerItemInfo> distinct = DistinctQueryableItems(validItems);
            if (distinct.Count != 1)
            {
                InnerItemInfo named = distinct.Count > 1 ? GetFirstItem(itemNo, validItems) : null;
                if (named == null)
                    return distinct.Count;
                distinct = new List<DistinctInnerItemInfo> { named };
            }
            DistinctInnerItemInfo item = distinct[0];
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            itemDTO = Convert2ItemDTO(item);
            if (fresh.IsFresh && fresh.ByWeight)
                itemDTO.real_qty = fresh.Qty;
            FreshItem(itemDTO, fresh.IsFresh, fresh.Amount, fresh.ByWeight);
            RefreshItemDTO(itemDTO);
            return 1;
        }

        /// <summary>
        /// 录入商品编码 through the SQL item query (GetItemsByBaseWhereSQL), for the sheets whose
        /// setting enterQueryItem_alpha asks for it: the typed text matches exactly with
        /// isItemExactMatch, otherwise anywhere ("%text%"); then as GetItems.
        /// </summary>
        protected int GetItems_beta(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out TItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            queryParams = queryParams ?? new Dictionary<string, object>();
            string itemNo = QueryValue(queryParams, "itemNo");
            ScaleLabelCode fresh = ReadScaleLabelCode(itemNo);
            if (fresh.IsFresh)
                itemNo = fresh.ItemNo;
            bool exact = SIConverter.TryBool(QueryValue(queryParams, "isItemExactMatch"));
            var sqlParams = new Dictionary<string, object>(queryParams);
            sqlParams["itemNo"] = itemNo;
            List<InnerItemInfo> items = Repository.QueryReadUncommitted<InnerItemInfo>(GetItemsByBaseWhereSQL(stockNo, sqlParams, curOperId, curBranchNo),
                new SqlParameter("@branchno", stockNo ?? string.Empty),
                new SqlParameter("@itemno", exact ? itemNo : "%" + itemNo + "%"));
            foreach (Expression<Func<InnerItemInfo, bool>> where in CreateOnItemEnterWhereExpr(queryParams) ?? new List<Expression<Func<InnerItemInfo, bool>>>())
                items = items.Where(where.Compile()).ToList();

            List<InnerItemInfo> validItems;
            if (ValidateItems(items, itemNo, out validItems, ref msg) == 0)
                return 0;
            List<DistinctInnerItemInfo> distinct = DistinctQueryableItems(validItems);
            if (distinct.Count != 1)
            {
                InnerItemInfo named = GetFirstItem(itemNo, validItems);
                if (named == null)
                    return distinct.Count;
                distinct = new List<DistinctInnerItemInfo> { named };
            }
            DistinctInnerItemInfo item = distinct[0];
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            itemDTO = Convert2ItemDTO(item);
            if (fresh.IsFresh && fresh.ByWeight)
                itemDTO.real_qty = fresh.Qty;
            FreshItem(itemDTO, fresh.IsFresh, fresh.Amount, fresh.ByWeight);
            RefreshItemDTO(itemDTO);
            return 1;
        }

        /// <summary>
        /// 选择商品（列表） through the SQL item query (GetItemsBy{Cls,Brand,Supply}NoSQL), for the
        /// sheets whose setting enterQueryItem_alpha asks for it; null for another type, so that
        /// the caller falls back to LoadSelectItems. Sorted by SortList, one page when both paging
        /// values are given; total counts all.
        /// </summary>
        protected List<TItemDTO> LoadSelectItems_alpha(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId,
            string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            total = 0;
            dicQueryParams = dicQueryParams ?? new Dictionary<string, object>();
            string sql;
            switch (type)
            {
                case "cls":
                    sql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    sql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    sql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                default:
                    return null;
            }
            string itemNo = QueryValue(dicQueryParams, "itemNo");
            bool exact = SIConverter.TryBool(QueryValue(dicQueryParams, "isItemExactMatch"));
            List<TItemDTO> items = Repository.QueryReadUncommitted<TItemDTO>(sql,
                new SqlParameter("@branchno", stockNo ?? string.Empty),
                new SqlParameter("@itemno", exact ? itemNo : "%" + itemNo + "%"));
            items = SortList(items, dicQueryParams);
            total = items.Count;
            if (pageIndex.HasValue && pageSize.HasValue)
                items = items.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList();
            items.ForEach(RefreshItemDTO);
            return items;
        }

        /// <summary>
        /// 选择商品（列表）: the branch's items of a class ("cls", the class and its sub-classes),
        /// a brand ("brand") or a supplier ("supply"), narrowed by the typed text (itemNo) and
        /// CreateSelectItemWhereExpr, sorted by SortList, priced, one page when both paging
        /// values are given; total counts all.
        /// </summary>
        public virtual List<TItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId,
            string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            dicQueryParams = dicQueryParams ?? new Dictionary<string, object>();
            string key = (id ?? string.Empty).Trim();
            IQueryable<InnerItemInfo> query;
            switch (type)
            {
                case "supply":
                    query = GetItemsBySupplyNo(key, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    query = GetItemsByBaseWhere(stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    if (key.Length > 0)
                        query = query.Where(i => i.item_brand == key);
                    break;
                default:
                    query = GetItemsByBaseWhere(stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    if (key.Length > 0)
                        query = query.Where(i => i.item_clsno.StartsWith(key));
                    break;
            }
            List<DistinctInnerItemInfo> distinct = DistinctQueryableItems(query.ToList());
            total = distinct.Count;
            List<TItemDTO> items = distinct.Select(Convert2ItemDTO).ToList();
            items = SortList(items, dicQueryParams);
            if (pageIndex.HasValue && pageSize.HasValue)
                items = items.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList();
            foreach (TItemDTO item in items)
            {
                DistinctInnerItemInfo source = distinct.First(d => d.item_no == item.item_no);
                CompletePriceInfo(source, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                PropertyAccess.Copy(Convert2ItemDTO(source), item);
                RefreshItemDTO(item);
            }
            return items;
        }

        /// <summary>
        /// The branch's valid items that the typed text (itemNo) names, with their place when
        /// requirePlace is set, narrowed by CreateSelectItemWhereExpr.
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            string itemNo = QueryValue(dicQueryParams, "itemNo");
            IQueryable<InnerItemInfo> items = string.IsNullOrEmpty(QueryValue(dicQueryParams, "requirePlace"))
                ? GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemNo)
                : GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, false);
            return ApplyWheres(GetValidQueryableItems(items), CreateSelectItemWhereExpr(dicQueryParams));
        }

        /// <summary>GetItemsByBaseWhere for the items whose main supplier is id (all when id is blank).</summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            string supplyNo = (id ?? string.Empty).Trim();
            return supplyNo.Length == 0 ? items : items.Where(i => i.main_supcust == supplyNo);
        }

        /// <summary>
        /// Orders the picked items by the column queryParams sort names (item_no when none or
        /// unknown), ascending unless order is "desc".
        /// </summary>
        protected virtual List<TItemDTO> SortList(List<TItemDTO> items, Dictionary<string, object> dicQueryParams)
        {
            string sort = QueryValue(dicQueryParams, "sort");
            bool asc = !string.Equals(QueryValue(dicQueryParams, "order"), "desc", StringComparison.OrdinalIgnoreCase);
            Expression<Func<TItemDTO, object>> selector = PropertyAccess.Selector<TItemDTO>(sort) ?? PropertyAccess.Selector<TItemDTO>("item_no");
            Func<TItemDTO, object> key = selector.Compile();
            return asc ? items.OrderBy(key).ToList() : items.OrderByDescending(key).ToList();
        }

        private int PopPageSize(Dictionary<string, object> queryParams)
        {
            int size = SIConverter.TryInt(QueryValue(queryParams, "popPageSizeSet"));
            return size > 0 ? size : 200;
        }

        #endregion

        #region 扫码

        /// <summary>
        /// Whether a scanned item always makes a new line. When false and the query names a
        /// stored sheet (sheetNo), a scan of an item the sheet already holds adds to that line.
        /// </summary>
        protected virtual bool GetScanDetailIsNew
        {
            get { return false; }
        }

        /// <summary>扫码后、查询前: the code to look up (the scanned one by default).</summary>
        protected virtual string GetScanDetailBefore(Dictionary<string, object> dicQueryParams, string itemNo, string curOperId, string curBranchNo)
        {
            return itemNo;
        }

        /// <summary>
        /// Extra conditions of the scan query, each starting with " and"; the row alias is rs and
        /// holds the item columns (item_no, sale_flag, supcust_no, stock_qty ...).
        /// </summary>
        protected virtual string GetScanDetailWhereSql(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            return " and rs.sale_flag <> '2' ";
        }

        /// <summary>
        /// The parameters of the scan query: @p_item_no (the code), @p_branch_no (the branch of
        /// the sheet), @p_currentBranchNo, @p_oper_id and @p_date (today).
        /// </summary>
        protected virtual List<SqlParameter> GetScanDetailParams(Dictionary<string, object> dicQueryParams, string itemNo, string curOperId, string curBranchNo)
        {
            string branchNo = QueryValue(dicQueryParams, "branchNo");
            return new List<SqlParameter>
            {
                new SqlParameter("@p_item_no", itemNo ?? string.Empty),
                new SqlParameter("@p_branch_no", string.IsNullOrEmpty(branchNo) ? curBranchNo ?? string.Empty : branchNo),
                new SqlParameter("@p_currentBranchNo", curBranchNo ?? string.Empty),
                new SqlParameter("@p_oper_id", curOperId ?? string.Empty),
                new SqlParameter("@p_date", DateTime.Today.ToString("yyyy-MM-dd"))
            };
        }

        /// <summary>扫码查询到商品后: the rows are checked by ValidateItems.</summary>
        protected virtual int GetScanDetailItemAfter(Dictionary<string, object> dicQueryParams, string itemNo, List<InnerItemInfo> items, out List<InnerItemInfo> validItems,
            string curOperId, string curBranchNo, out string msg)
        {
            msg = string.Empty;
            return ValidateItems(items, itemNo, out validItems, ref msg);
        }

        /// <summary>扫码明细生成后: the line as it is; false refuses it with msg.</summary>
        protected virtual bool GetScanDetailAfter(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, TDetailDTO inDto, out TDetailDTO outDto, out string msg)
        {
            msg = string.Empty;
            outDto = inDto;
            return true;
        }

        /// <summary>
        /// 扫码: the scanned code (a scale label is read first) is matched exactly against the
        /// item codes and barcodes of the branch stockNo, through GetScanDetailWhereSql,
        /// GetScanDetailParams and CreateScanWhereExpr. One item found gives 1 and a line of
        /// count pieces (1 when none is given; a weighed label gives its weight) priced for the
        /// branch; 0 means nothing usable (msg says why); more than 1 is the number of items that
        /// share the code.
        /// </summary>
        public virtual int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo,
            out TDetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;
            dicQueryParams = dicQueryParams ?? new Dictionary<string, object>();
            if (string.IsNullOrWhiteSpace(itemNo))
            {
                msg = "商品编码不能为空！";
                return 0;
            }
            string code = itemNo.Trim();
            ScaleLabelCode fresh = ReadScaleLabelCode(code);
            if (fresh.IsFresh)
                code = fresh.ItemNo;
            code = GetScanDetailBefore(dicQueryParams, code, curOperId, curBranchNo);

            List<SqlParameter> parameters = GetScanDetailParams(dicQueryParams, code, curOperId, curBranchNo) ?? new List<SqlParameter>();
            if (!parameters.Any(p => string.Equals(p.ParameterName, "@p_item_no", StringComparison.OrdinalIgnoreCase)))
                parameters.Add(new SqlParameter("@p_item_no", code));
            parameters.Add(new SqlParameter("@p_stock_no", stockNo ?? string.Empty));
            string sql = "SELECT rs.* FROM (" + ItemSelectSql("@p_stock_no") + ") rs" +
                         " WHERE (rs.item_no = @p_item_no OR rs.item_subno = @p_item_no OR rs.item_supcust = @p_item_no OR rs.item_rem = @p_item_no" +
                         " OR EXISTS (SELECT 1 FROM t_bd_item_barcode b WHERE b.item_no = rs.item_no AND b.item_barcode = @p_item_no))" +
                         GetScanDetailWhereSql(dicQueryParams, curOperId, curBranchNo);
            IEnumerable<InnerItemInfo> found = Repository.QueryReadUncommitted<InnerItemInfo>(sql, parameters.Cast<object>().ToArray());
            foreach (Expression<Func<InnerItemInfo, bool>> where in CreateScanWhereExpr(dicQueryParams) ?? new List<Expression<Func<InnerItemInfo, bool>>>())
                found = found.Where(where.Compile());

            List<InnerItemInfo> validItems;
            string afterMsg;
            int result = GetScanDetailItemAfter(dicQueryParams, code, found.ToList(), out validItems, curOperId, curBranchNo, out afterMsg);
            if (result == 0)
            {
                msg = afterMsg;
                return 0;
            }
            List<DistinctInnerItemInfo> distinct = DistinctQueryableItems(validItems);
            if (distinct.Count != 1)
            {
                InnerItemInfo named = GetFirstItem(code, validItems);
                if (named == null)
                    return distinct.Count;
                distinct = new List<DistinctInnerItemInfo> { named };
            }

            DistinctInnerItemInfo item = distinct[0];
            CompletePriceInfo(item, stockNo, dicQueryParams, curOperId, curBranchNo);
            TDetailDTO line = Convert2TDetailDTO(item);
            line.real_qty = fresh.IsFresh && fresh.ByWeight ? fresh.Qty : count ?? 1;
            if (!GetScanDetailIsNew)
                AddToStoredLine(line, QueryValue(dicQueryParams, "sheetNo"));
            FreshDeatil(line, fresh.IsFresh, fresh.Amount, fresh.ByWeight);
            RefreshScanDetailDTO(line);

            string afterScanMsg;
            if (!GetScanDetailAfter(dicQueryParams, curOperId, curBranchNo, line, out detailDTO, out afterScanMsg))
            {
                msg = afterScanMsg;
                detailDTO = null;
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// A scan of an item the stored sheet already holds continues that line: its flow_id and
        /// row_id, and its quantity plus the scanned one.
        /// </summary>
        private void AddToStoredLine(TDetailDTO line, string sheetNo)
        {
            if (string.IsNullOrEmpty(sheetNo))
                return;
            string itemNo = line.item_no;
            TDetail stored = Repository.Set<TDetail>().AsNoTracking().Where(d => d.sheet_no == sheetNo && d.item_no == itemNo)
                .OrderBy(d => d.flow_id).FirstOrDefault();
            if (stored == null)
                return;
            line.flow_id = stored.flow_id;
            line.row_id = stored.row_id;
            line.sheet_no = sheetNo;
            line.real_qty = (line.real_qty ?? 0) + ((PropertyAccess.Get(stored, "real_qty") as decimal?) ?? 0);
        }

        #endregion

        #region 商品查询 SQL

        /// <summary>
        /// The SQL of the item pickers that run on text: the items of the branch @branchno with
        /// their prices there (the branch price of the store, else the item's; nothing for a
        /// wholesale customer branch, trade_type "8"), stock and average cost, sale flag and
        /// supplier (alias ii for the item, bp for the branch price, bs for the stock), limited to
        /// the popup page size; the typed text (itemNo) is matched through @itemno, exactly when
        /// isItemExactMatch is set, otherwise with LIKE (the caller adds the wildcards); the
        /// conditions of GetExtraWhereSQL and the operator's class and brand rights are added.
        /// </summary>
        protected virtual string GetItemsByBaseWhereSQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            dicQueryParams = dicQueryParams ?? new Dictionary<string, object>();
            return ItemSelectSql("@branchno", PopPageSize(dicQueryParams)) + ItemWhereSql(dicQueryParams, curOperId, curBranchNo);
        }

        /// <summary>
        /// The WHERE clause of GetItemsByBaseWhereSQL: stock on hand only with filterNonStock,
        /// GetExtraWhereSQL, the operator's class and brand rights, and the typed text.
        /// </summary>
        protected string ItemWhereSql(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            string itemNo = QueryValue(dicQueryParams, "itemNo");
            bool exact = SIConverter.TryBool(QueryValue(dicQueryParams, "isItemExactMatch"));
            var sql = new StringBuilder(" WHERE 1 = 1");
            if (SIConverter.TryBool(QueryValue(dicQueryParams, "filterNonStock")))
                sql.Append(" AND ISNULL(bs.stock_qty,0) <> 0");
            sql.Append(GetExtraWhereSQL(dicQueryParams));
            sql.Append(GetAuthorizationSQL(curOperId));
            if (!string.IsNullOrEmpty(itemNo))
            {
                string op = exact ? "=" : "LIKE";
                sql.AppendFormat(" AND (ii.item_no {0} @itemno OR ii.item_subno {0} @itemno OR ii.item_supcust {0} @itemno OR ii.item_rem {0} @itemno" +
                                 " OR ii.item_name {0} @itemno OR ii.item_no IN (SELECT item_no FROM t_bd_item_barcode WHERE item_barcode {0} @itemno))", op);
            }
            return sql.ToString();
        }

        /// <summary>GetItemsByBaseWhereSQL for the items of a class and its sub-classes.</summary>
        protected virtual string GetItemsByClsNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            return GetItemsByBaseWhereSQL(stockNo, dicQueryParams, currentOperId, currentBranchNo) + KeyCondition("ii.item_clsno LIKE '{0}%'", id);
        }

        /// <summary>GetItemsByBaseWhereSQL for the items of a brand.</summary>
        protected virtual string GetItemsByBrandNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            return GetItemsByBaseWhereSQL(stockNo, dicQueryParams, currentOperId, currentBranchNo) + KeyCondition("ii.item_brand = '{0}'", id);
        }

        /// <summary>GetItemsByBaseWhereSQL for the items a supplier delivers (main supplier, or supplier of the branch price).</summary>
        protected virtual string GetItemsBySupplyNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            return GetItemsByBaseWhereSQL(stockNo, dicQueryParams, currentOperId, currentBranchNo) + KeyCondition("ISNULL(bp.supcust_no, ii.main_supcust) = '{0}'", id);
        }

        /// <summary>
        /// The condition for a picker key; the key is an item-master code, written as a literal
        /// with its quotes doubled because the callers run the text with @branchno and @itemno
        /// only.
        /// </summary>
        private static string KeyCondition(string condition, string id)
        {
            string key = (id ?? string.Empty).Trim();
            return key.Length == 0 ? string.Empty : " AND " + string.Format(condition, key.Replace("'", "''"));
        }

        /// <summary>Extra conditions of the SQL item pickers, each starting with " AND"; none here.</summary>
        public virtual string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            return string.Empty;
        }

        /// <summary>The parameters of the SQL item pickers: @branchno (the stock branch) and @itemno (queryParams itemNo).</summary>
        public virtual List<SqlParameter> GetParameter(string stockNo, Dictionary<string, object> queryParams)
        {
            return new List<SqlParameter>
            {
                new SqlParameter("@branchno", stockNo ?? string.Empty),
                new SqlParameter("@itemno", QueryValue(queryParams, "itemNo"))
            };
        }

        /// <summary>
        /// The operator's item data rights (class and brand) as " AND ..." conditions on the item
        /// alias ii of the item SQL; "" when the operator is not limited.
        /// </summary>
        protected virtual string GetAuthorizationSQL(string curOperId)
        {
            var conditions = new Dictionary<string, Newtonsoft.Json.Linq.JToken>();
            return GrantByClass("ii", "item_clsno", conditions, curOperId, null, null, false, null)
                   + GrantByBrand("ii", "item_brand", conditions, curOperId, null, null, false, null);
        }

        /// <summary>
        /// SELECT ... FROM the item master with its class, brand, the branch price of the store
        /// (the first four characters of the branch), the stock and average cost of the branch
        /// and the branch's trade type, and the columns of ItemSelectColumns; branchParam names the
        /// branch parameter, extraColumns and extraJoins add to the select list and the joins.
        /// </summary>
        protected string ItemSelectSql(string branchParam, int top = 0, string extraColumns = "", string extraJoins = "")
        {
            var sql = new StringBuilder("SELECT ");
            if (top > 0)
                sql.Append("TOP (" + top + ") ");
            sql.Append("ii.item_no, ii.item_name, ii.item_subno, ii.item_size, ii.unit_no, ii.item_rem, ii.item_supcust, ii.item_clsno, ii.item_brand,");
            sql.Append(" ISNULL(ic.item_clsname,'') AS item_clsname, ISNULL(ibr.item_brandname,'') AS item_brandname, ii.main_supcust,");
            sql.Append(" ISNULL(bp.supcust_no, ii.main_supcust) AS supcust_no, sup.sup_name, ii.package_ratio, ii.item_englishname, ii.item_stock, ii.combine_sta, ISNULL(bp.sale_flag, ii.sale_flag) AS sale_flag,");
            sql.Append(" ii.status, ii.stock_type, ii.product_area, ii.try_flag, ii.item_sup_flag, ii.day_clean, ii.box_conn_qty, ii.valid_days,");
            sql.Append(" CAST(ii.not_sale_days AS int) AS not_sale_days, ii.build_date, ii.price AS item_price,");
            sql.Append(" CAST(ii.purchase_spec AS numeric(18,4)) AS purchase_spec, CAST(ii.shipment_spec AS numeric(18,4)) AS shipment_spec,");
            sql.Append(" CAST(ii.purchase_tax AS numeric(18,4)) AS purchase_tax, CAST(ii.sale_tax AS numeric(18,4)) AS sale_tax,");
            sql.Append(" " + branchParam + " AS branch_no, ii.branch_price,");
            sql.Append(" CAST(ISNULL(bp.price, CASE WHEN bi.trade_type = '8' THEN 0 ELSE ii.price END) AS numeric(18,4)) AS price,");
            sql.Append(" CAST(ISNULL(bp.sale_price, CASE WHEN bi.trade_type = '8' THEN 0 ELSE ii.sale_price END) AS numeric(18,4)) AS sale_price,");
            sql.Append(" CAST(ISNULL(bp.base_price, CASE WHEN bi.trade_type = '8' THEN 0 ELSE ii.base_price END) AS numeric(18,4)) AS base_price,");
            sql.Append(" CAST(ISNULL(bp.scheme_price, ii.scheme_price) AS numeric(18,4)) AS scheme_price,");
            sql.Append(" CAST(ISNULL(bp.vip_price, ii.vip_price) AS numeric(18,4)) AS vip_price,");
            for (int i = 2; i <= 5; i++)
                sql.AppendFormat(" CAST(ISNULL(bp.vip_price{0}, ii.vip_price{0}) AS numeric(18,4)) AS vip_price{0},", i);
            for (int i = 1; i <= 8; i++)
                sql.AppendFormat(" CAST(ISNULL(bp.base_price{0}, ii.base_price{0}) AS numeric(18,4)) AS base_price{0},", i);
            for (int i = 1; i <= 9; i++)
                sql.AppendFormat(" CAST(ii.pro_code{0} AS varchar(40)) AS pro_code{0},", i);
            sql.Append(" CAST(ISNULL(bs.stock_qty,0) AS numeric(18,4)) AS stock_qty, CAST(ISNULL(bs.avg_cost,0) AS numeric(18,4)) AS avg_cost");
            sql.Append(ItemSelectColumns);
            sql.Append(extraColumns);
            sql.Append(" FROM t_bd_item_info ii");
            sql.Append(" LEFT JOIN t_bd_item_cls ic ON ic.item_clsno = ii.item_clsno");
            sql.Append(" LEFT JOIN t_bd_item_brand ibr ON ibr.item_brand = ii.item_brand");
            sql.Append(" LEFT JOIN t_bd_supcust_info sup ON sup.supcust_no = ii.main_supcust");
            sql.Append(" LEFT JOIN t_pc_branch_price bp ON bp.item_no = ii.item_no AND bp.branch_no = LEFT(" + branchParam + ",4)");
            sql.Append(" LEFT JOIN t_im_branch_stock bs ON bs.item_no = ii.item_no AND bs.branch_no = " + branchParam);
            sql.Append(" LEFT JOIN t_bd_branch_info bi ON bi.branch_no = " + branchParam);
            sql.Append(extraJoins);
            return sql.ToString();
        }

        /// <summary>
        /// Further columns of the item SQL (", expr AS name" each, over the aliases of
        /// ItemSelectSql) that a family of sheets reads; none here.
        /// </summary>
        protected virtual string ItemSelectColumns
        {
            get { return string.Empty; }
        }

        #endregion

        #region 条码库存

        /// <summary>
        /// 条码（批次）库存 of a branch, narrowed by CreateLoadBarcodeStockWhereExpr, by item and
        /// barcode; one page when both paging values are given, total counts all.
        /// </summary>
        public virtual IQueryable<t_im_barcode_stock> LoadBarcodeStock(string branchNo, Dictionary<string, object> dicQueryParams, int? pageIndex, int? pageSize, out int total)
        {
            IQueryable<t_im_barcode_stock> stock = Repository.t_im_barcode_stock.Where(s => s.branch_no == branchNo);
            foreach (Expression<Func<t_im_barcode_stock, bool>> where in CreateLoadBarcodeStockWhereExpr(dicQueryParams ?? new Dictionary<string, object>()))
                stock = stock.Where(where);
            total = stock.Count();
            return PropertyAccess.Page(stock.OrderBy(s => s.item_no).ThenBy(s => s.item_barcode), pageIndex, pageSize);
        }

        /// <summary>条码库存的条件: the item (itemNo) when one is given, and stock on hand only with filterNonStock.</summary>
        protected virtual List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var wheres = new List<Expression<Func<t_im_barcode_stock, bool>>>();
            string itemNo = QueryValue(dicQueryParams, "itemNo");
            if (!string.IsNullOrEmpty(itemNo))
                wheres.Add(s => s.item_no == itemNo);
            if (SIConverter.TryBool(QueryValue(dicQueryParams, "filterNonStock")))
                wheres.Add(s => s.stock_qty != 0);
            return wheres;
        }

        #endregion

        #region 转换

        /// <summary>商品到商品DTO: the columns of the same name; spec is the purchase spec, tax the purchase tax, cost_price the average cost.</summary>
        protected virtual TItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            if (item == null)
                return null;
            TItemDTO dto = PropertyAccess.Copy(item, Activator.CreateInstance<TItemDTO>());
            dto.spec = item.purchase_spec;
            dto.tax = item.purchase_tax;
            dto.cost_price = item.avg_cost;
            return dto;
        }

        /// <summary>商品到商品DTO, for a list.</summary>
        protected virtual List<TItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.ToList().Select(Convert2ItemDTO).ToList();
        }

        /// <summary>
        /// 商品到明细DTO: the columns of the same name; spec is the purchase spec, tax the purchase
        /// tax, cost_price the average cost, item_price the item's own price.
        /// </summary>
        protected virtual TDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            if (item == null)
                return null;
            TDetailDTO dto = PropertyAccess.Copy(item, new TDetailDTO());
            dto.spec = item.purchase_spec;
            dto.tax = item.purchase_tax;
            dto.cost_price = item.avg_cost;
            dto.flow_id = 0;
            return dto;
        }

        /// <summary>商品到明细DTO, for a list.</summary>
        protected virtual List<TDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.ToList().Select(Convert2TDetailDTO).ToList();
        }

        /// <summary>商品DTO的计算列: large_qty = real_qty / spec, sub_amt = price × real_qty, tax_amt the tax share of sub_amt.</summary>
        protected virtual void RefreshItemDTO(TItemDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / (d.spec.HasValue && d.spec.Value != 0 ? d.spec.Value : 1);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
        }

        /// <summary>扫码明细的计算列, as for an item.</summary>
        protected virtual void RefreshScanDetailDTO(TDetailDTO d)
        {
            RefreshLine(d);
        }

        /// <summary>导入明细的计算列, as for an item.</summary>
        protected virtual void RefreshImportDetailDTO(TDetailDTO d)
        {
            RefreshLine(d);
        }

        /// <summary>
        /// 导入明细: the mapped columns of the file row (source) into the line fields of the same
        /// name (dest; item_no is the key and stays), then the computed columns.
        /// </summary>
        protected virtual void RefreshImportDetailDTO(TDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            if (columnMaps != null && importData != null)
            {
                foreach (ImportColumnMap map in columnMaps)
                {
                    if (string.IsNullOrEmpty(map.dest) || map.dest == "item_no" || !importData.Table.Columns.Contains(map.source ?? string.Empty))
                        continue;
                    SetImported(d, map.dest, importData[map.source]);
                }
            }
            RefreshImportDetailDTO(d);
        }

        private static void SetImported(object target, string name, object value)
        {
            System.Reflection.PropertyInfo property = PropertyAccess.Find(target.GetType(), name);
            if (property == null || !property.CanWrite)
                return;
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object converted;
            if (type == typeof(decimal)) converted = SIConverter.TryDec(value);
            else if (type == typeof(int)) converted = SIConverter.TryInt(value);
            else if (type == typeof(DateTime)) converted = SIConverter.TryDateTime(value);
            else if (type == typeof(string)) converted = SIConverter.TryStr(value).Trim();
            else return;
            property.SetValue(target, converted, null);
        }

        private static void RefreshLine(TDetailDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / (d.spec.HasValue && d.spec.Value != 0 ? d.spec.Value : 1);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
        }

        #endregion
    }
}
