/*
 * Looks up one item for a stock-check screen and builds its DTO, with price and average cost
 * filled in. GetItems reads its options from the query dictionary and joins checkNo onto stockNo
 * as "stock|check". It turns a fresh-produce code into an item number, then narrows a queryable
 * with the item number and the extra filters. It takes up to the page size, validates and
 * distincts the rows, and returns 1 with a DTO only when exactly one item remains. The price
 * helpers and GetItemsForImport all read the branch or sheet back out of that "|"-joined string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService

    {
        /// <summary>
        /// 获取盘点的商品信息
        /// </summary>
        public int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out DCItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;

            // Missing keys fall back to defaults: no exact match, and a page size of 200 rows.
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool((dynamic)queryParams["isItemExactMatch"]) : false;
            int pageSizePlan = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt((dynamic)queryParams["popPageSizeSet"]) : 200;

            // A missing key gives an empty string, never null, so the later StartsWith and
            // IsNullOrEmpty checks are safe to call.
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString((dynamic)queryParams["itemNo"]) : "";
            string checkNo = queryParams.ContainsKey("checkNo") ? Convert.ToString((dynamic)queryParams["checkNo"]) : "";
            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString((dynamic)queryParams["filterItemNoType"]) : "";

            // For example "0001" with checkNo "C01" becomes "0001|C01". CompletePriceInfo later
            // splits on '|' to get "0001" back as the branch.
            if (!string.IsNullOrEmpty(checkNo))
                stockNo += "|" + checkNo;

            //查询条件为生鲜编码时解析生鲜编码
            var freshCode = this.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            var itemNoNew = "";
            bool isFreshCode = false;
            bool isEofSeparator = false;
            decimal freshPrice = 0;
            decimal weight = 0;
            // Parsing runs only when the code starts with that prefix. itemNo is replaced only
            // when FreshItemParse reports a fresh code, so other codes that share the prefix are
            // searched as typed.
            if (!string.IsNullOrEmpty(freshCode) && itemNo.StartsWith(freshCode))
            {
                FreshItemParse(freshCode, itemNo.Trim(), out itemNoNew, out isFreshCode, out isEofSeparator, out freshPrice, out weight);
                if (isFreshCode)
                {
                    itemNo = itemNoNew;
                }
            }

            // The isItemExactMatch flag decides whether itemNo must match exactly or only partly.
            var queryableItems = GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);

            // The extra filters are chained as Where calls on the IQueryable. A null or empty list
            // leaves the query unchanged, and nothing runs until ToList.
            var wheres = CreateOnItemEnterWhereExpr(queryParams);
            if (wheres != null && wheres.Count > 0)
            {
                foreach (var where in wheres)
                {
                    queryableItems = queryableItems.Where(where);
                }
            }

            // The query runs here, and at most pageSizePlan rows are loaded.
            List<InnerItemInfo> queryedItems = queryableItems.Take(pageSizePlan).ToList();

            int result = 0;

            // The item-number-type check runs only for a single row. It keeps that row only if its
            // item_no equals the searched number, so a hit found through another field is rejected
            // with msg and a return of 0.
            if (queryedItems.Count == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    queryedItems = queryedItems.Where(
                        i => i.item_no == itemNo)
                        .ToList();

                    if (queryedItems.Count == 0)
                    {
                        var itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                        return queryedItems.Count;
                    }
                }
            }

            // ValidateItems returns a status and hands back the list through out, which replaces
            // queryedItems. Any status of 0 ends the lookup with itemDTO still null.
            result = ValidateItems(queryedItems, itemNo, out queryedItems, ref msg);
            if (result == 0)
                return 0;


            /* -- 查询商品信息的结果集 -- */
            var itemNoDistincted = DistinctQueryableItems(queryedItems);
            // Several distinct items can still give one result when exactly one of them has the
            // searched item_no. Otherwise the count is returned, which is 0 or greater than 1, and
            // no DTO is built. itemDTO is assigned only on the paths that return 1.
            if (itemNoDistincted.Count != 1)
            {
                var filteredItem = itemNoDistincted.FindAll(i => i.item_no == itemNo);
                if (filteredItem.Count == 1)
                {
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, filteredItem[0]);
                    return 1;
                }
                else
                {
                    return itemNoDistincted.Count;
                }
            }
            else
            {
                DistinctInnerItemInfo item = itemNoDistincted.First();

                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, item);

                return 1;
            }

        }

        /// <summary>
        /// The incoming itemDTO is ignored and replaced. Prices are filled in first so that
        /// Convert2ItemDTO copies them, and RefreshItemDTO then runs on the finished DTO.
        /// </summary>
        private DCItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, DCItemDTO itemDTO, DistinctInnerItemInfo item)
        {
            //获取或生鲜商品的相关价格数据，并就行返回
            this.CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);

            itemDTO = this.Convert2ItemDTO(item);
            RefreshItemDTO(itemDTO);

            return itemDTO;
        }



        /// <summary>
        /// The branch is the text before the first '|', for example "0001|C01" gives "0001", and a
        /// string without '|' is used whole. First() throws if either price service returns an
        /// empty list for the item.
        /// </summary>
        protected void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var branchNo = stockNo.Split('|')[0];

            var priceDTOLst = this._priceSrv.GetItemPriceBase(new List<string>() { item.item_no }, branchNo, "2");
            item.sale_price = priceDTOLst.First().price;

            var avgCostDTOLst = this._priceSrv.GetAvgCost(new List<string>() { item.item_no }, branchNo);
            item.avg_cost = avgCostDTOLst.First().price;
        }



        /// <summary>
        /// Makes one price call for all the details instead of one per item, then matches results
        /// by item_no, taking the first match. A detail with no match keeps its old price, and both
        /// price and price_sale get the same value. Average cost is not filled here.
        /// </summary>
        public void CompletePriceInfo(List<DCDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNoLst = items.Select(p => { return p.item_no; }).ToList();
            var branchNo = stockNo.Split('|')[0];

            var priceLst = this._priceSrv.GetItemPriceBase(itemNoLst, branchNo, "2");

            items.ForEach(p =>
            {
                var price = priceLst.FirstOrDefault(pLst => pLst.item_no == p.item_no);
                if (price != null)
                {
                    p.price = price.price;
                    p.price_sale = price.price;
                }
            });
        }



        /// <summary>
        /// A requested value matches when it is an item_no, an item_subno, or a barcode whose
        /// item_no is collected first. The barcode lookup runs right away, so the later Where uses
        /// a list in memory. A null or empty list returns every item unfiltered.
        /// </summary>
        protected IQueryable<InnerItemInfo> GetInQueryableItems(string stockNo, string curOperId, List<string> lstItemNo)
        {
            var queryableItems = this.GetAllQueryableItemsByBarcode(stockNo, curOperId);

            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                var itemLstMatchItemBarcode = this.Repository.t_bd_item_barcode.Where(r => lstItemNo.Contains(r.item_barcode));

                var items = new List<string>();

                if (itemLstMatchItemBarcode.Any())
                {
                    items = itemLstMatchItemBarcode.Select(r => r.item_no).Distinct().ToList();
                }

                queryableItems = queryableItems.Where(
                    i => lstItemNo.Contains(i.item_no) || lstItemNo.Contains(i.item_subno)
                  || items.Contains(i.item_no)
               );
            }
            return queryableItems;
        }

        protected virtual List<DCDetailDTO> GetItemsForImport(string stockNo, string curOperId)
        {
            var sheetNo = string.Empty;

            // stockNo may be "branch|sheet". Without '|' the sheet number stays empty.
            if (stockNo.Contains("|"))
            {
                var arrStockInfo = stockNo.Split('|');
                stockNo = arrStockInfo[0];
                sheetNo = arrStockInfo[1];
            }

            var sbSql = new StringBuilder();
            sbSql.Append("SELECT ");
            sbSql.Append(" i.[item_no] AS [item_no], ");
            sbSql.Append(" i.[item_size] AS [item_size], ");
            sbSql.Append(" i.[price] AS [price], ");
            sbSql.Append(" i.[item_rem] AS [item_rem], ");
            sbSql.Append(" i.[item_supcust] AS [item_supcust], ");
            sbSql.Append(" i.[item_clsno] AS [item_clsno], ");
            sbSql.Append(" i.[item_brand] AS [item_brand], ");
            sbSql.Append(" i.[unit_no] AS [unit_no], ");
            sbSql.Append(" i.[valid_days] AS [valid_days], ");
            sbSql.Append(" i.[main_supcust] AS [main_supcust], ");
            sbSql.Append(" i.[purchase_spec] AS [purchase_spec], ");
            sbSql.Append(" i.[shipment_spec] AS [shipment_spec], ");
            sbSql.Append(" i.[purchase_tax] AS [purchase_tax], ");
            sbSql.Append(" i.[sale_tax] AS [sale_tax], ");
            sbSql.Append(" i.[combine_sta] AS [combine_sta], ");
            sbSql.Append(" i.[item_stock] AS [item_stock], ");
            sbSql.Append(" i.[status] AS [status], ");
            sbSql.Append(" i.[stock_type] AS [stock_type], ");
            sbSql.Append(" i.[product_area] AS [product_area], ");
            sbSql.Append(" i.[try_flag] AS [try_flag], ");
            sbSql.Append(" i.[sale_flag] AS [sale_flag], ");
            sbSql.Append(" bak.[stock_qty] AS [stock_qty] ");

            sbSql.Append(" FROM   [dbo].[t_bd_item_info] i");

            // The LEFT JOIN keeps every item row and takes stock_qty from the check backup only
            // for the given branch and sheet, so items with no backup row get a null stock_qty.
            sbSql.Append(" LEFT JOIN [dbo].[t_im_check_bak] AS bak ON "
                + "([bak].[branch_no] = '" + stockNo + "') AND "
                + "([bak].[sheet_no] = '" + sheetNo + "') AND "
                + "([i].[item_no] = [bak].[item_no])");

            // Keeps items whose item_stock is '1' or whose combine_sta is '1' or 'P', and drops
            // those with sale_flag '2'.
            sbSql.Append(" where ([i].[item_stock] = '1' OR [i].[combine_sta] IN ('1','P')) AND '2' <> [i].[sale_flag]");

            return null;
        }


    }
}
