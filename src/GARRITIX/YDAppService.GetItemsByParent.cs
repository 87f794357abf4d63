/*
 * Resolves a scanned or typed item number against a stock into either one fully priced item DTO or
 * a count of candidates. GetItemsByParent reads its options from queryParams and may rewrite a
 * fresh-item code into a plain item number. It then builds and filters a query, keeps at most a
 * page of rows, and validates and de-duplicates them. A single surviving item goes to getItemsEx,
 * which prices it, fills in its category name and applies the fresh-item values. The result is 0
 * with msg set on rejection, 1 with itemDTO set, or otherwise the number of distinct candidates
 * with itemDTO left null.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class YDAppService
    {
        public int GetItemsByParent(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo,out YDItemDTO itemDTO, ref string msg)
        {
            // A missing key falls back to its default: no exact match, a page size of 200, empty
            // strings, and CTM off.
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            int popPageSize = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            string itemNameAndPlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";
            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            string discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";
            bool isCTMOpen = queryParams.ContainsKey("isCTMOpen") ? Convert.ToBoolean(queryParams["isCTMOpen"]) : false;
            itemDTO = null;

            #region 进店销售验证
            // The prefix comes from a system setting; only item numbers that start with it are
            // treated as fresh-item codes.
            string frontPlu = this.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string destPlu = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;
            // An empty prefix skips the parse. itemNo is replaced only when FreshItemParse reports
            // a fresh item, so the later exact-match step compares against the parsed number.
            if (!string.IsNullOrEmpty(frontPlu) && itemNo.StartsWith(frontPlu))
            {
                FreshItemParse(frontPlu, itemNo.Trim(), out  destPlu, out  bFreshItem, out  bFreshWgt, out  decFreshAmt, out  decFreshQty);
                if (bFreshItem)
                {
                    itemNo = destPlu;
                }
            }
            #endregion

            IQueryable<InnerItemInfo> itemsQueryable = null;

            // A non-empty requirePlace selects the query that also matches on item name and place;
            // otherwise the plain like-query is used.
            if (string.IsNullOrEmpty(itemNameAndPlace))
            {
                itemsQueryable = this.GetLikeQueryableItems(stockNo, curOperId,
                    itemNo, isItemExactMatch);
            }
            else
            {
                itemsQueryable = this.GetLikeQueryableItemsWithItemNameAndPlaceQuery(
                    stockNo, curOperId,
                    itemNo, isItemExactMatch);
            }
            // Each extra expression is chained onto the query before Take, so the page limit
            // counts only rows that pass every filter.
            var whereExpsList = this.CreateOnItemEnterWhereExpr(queryParams);
            if (whereExpsList != null && whereExpsList.Count > 0)
            {
                foreach (var expr in whereExpsList)
                {
                    itemsQueryable = itemsQueryable.Where(expr);
                }
            }

            // Only the first popPageSize rows are fetched; any further matches never reach
            // validation or the candidate count.
            var items = itemsQueryable.Take(popPageSize).ToList();


            // The item-number-type filter applies only when exactly one row came back; with
            // several rows, rows of the excluded type stay in the list.
            if (items.Count == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    items = items.Where((s) => s.item_no_type != filterItemNoType).ToList();
                    if (items.Count == 0)
                    {
                        string typeText = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + typeText + "】,不允许" + typeText + "发生业务！";
                        return 0;
                    }
                }
            }

            List<InnerItemInfo> temItems = null;

            int validateFlag;
            // When CTM is on, the ValidateItems overload that also takes stockNo is used. A zero
            // result ends the lookup with msg already set.
            if (!isCTMOpen)
            {
                validateFlag = this.ValidateItems(items, itemNo, out temItems, ref msg);
            }
            else
            {
                validateFlag = this.ValidateItems(items, itemNo, stockNo, out temItems, ref msg);
            }
            if (validateFlag == 0)
                return 0;

            var distinctItems = this.DistinctQueryableItems(temItems);

            if (distinctItems.Count == 1)
            {
                var item = distinctItems.First();
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty, item);
                return 1;
            }
            else
            {
                // Among several candidates, a single one whose item_no equals itemNo exactly wins.
                // For example, a search for "123" that matches "123" and "1234" returns 1 with
                // "123".
                var exactMatchItems = distinctItems.FindAll((s) => s.item_no == itemNo);
                if (exactMatchItems.Count == 1)
                {
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty, exactMatchItems[0]);
                    return 1;
                }
            }
            // Neither branch resolved a single item, so the caller gets the candidate count and
            // itemDTO stays null.
            return distinctItems.Count;
        }

        /// <summary>
        /// The incoming itemDTO is ignored and replaced with the DTO built from item.
        /// </summary>
        private YDItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, YDItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, DistinctInnerItemInfo item)
        {
            //由于此处的item是在查库的时候截取部分指定商品字段的，为了保证调价得到改变的用户视图层ViewDataDTO的属性能够得到更新
            //此处首先更新价格
            this.CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            //补全部类名称
            this.CompleteProCodeName(item);
            // A non-empty discount overwrites num1 before conversion, and Convert.ToDecimal throws
            // on text that is not numeric.
            if (!string.IsNullOrEmpty(discount))
            {
                item.num1 = Convert.ToDecimal(discount);
            }
            itemDTO = this.Convert2ItemDTO(item);
            // For a weighed fresh item, the quantity parsed from the code replaces the DTO's
            // quantity before FreshItem applies the parsed amount.
            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty = decFreshQty;
            }
            //进店销售验证
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            this.RefreshItemDTO(itemDTO);
            return itemDTO;
        }


        /// <summary>
        /// Only the first returned price is used. When a lookup returns nothing, the corresponding
        /// field keeps its earlier value.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // A missing branch key becomes an empty string rather than null.
            dynamic dBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? queryParams["dBranchNo"] : "");
            dynamic branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");

            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> priceDtos = GetSchemePrice(new List<string> { item.item_no }, branchNo, dBranchNo, curBranchNo);
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> priceDtos2 = this.getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");

            if (priceDtos.Any())
            {
                item.price = priceDtos.First().price;
            }
            if (priceDtos2.Any())
            {
                item.sale_price = priceDtos2.First().price;
            }
        }
    }
}
