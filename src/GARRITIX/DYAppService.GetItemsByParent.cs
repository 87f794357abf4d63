/*
 * Looks up items for an entered code within a stock and either fills one item DTO or reports how
 * many candidates remain. GetItemsByParent reads options from queryParams, rewrites codes carrying
 * the fresh-item prefix through FreshItemParse, builds a query with one of two helpers, narrows it
 * with extra where expressions, and caps it to a page. It then applies a code-type check,
 * validation and deduplication, and builds the DTO through getItemsEx when one item is left.
 * CompletePriceInfo overwrites an item's price and sale price from two price lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using System.Data;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        /// <summary>
        /// Returns 0 when the item is rejected or validation fails, 1 when itemDTO was built, and
        /// otherwise the distinct candidate count, which can itself be 0; itemDTO stays null unless
        /// 1 is returned.
        /// </summary>
        public int GetItemsByParent(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out DYItemDTO itemDTO, ref string msg)
        {
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool((dynamic)queryParams["isItemExactMatch"]) : false;
            // Caps how many rows are fetched at the Take below; 200 when the key is absent.
            int popPageSize = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt((dynamic)queryParams["popPageSizeSet"]) : 200;

            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString((dynamic)queryParams["itemNo"]) : "";
            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString((dynamic)queryParams["filterItemNoType"]) : "";
            string placeName = queryParams.ContainsKey("requirePlace") ? Convert.ToString((dynamic)queryParams["requirePlace"]) : "";
            string strDiscount = queryParams.ContainsKey("discount") ? Convert.ToString((dynamic)queryParams["discount"]) : "";
            bool isCTMOpen = queryParams.ContainsKey("isCTMOpen") ? Convert.ToBoolean((dynamic)queryParams["isCTMOpen"]) : false;

            itemDTO = null;
            var bCTMOpen = isCTMOpen == true ? true : false;
            var ftm_freshno = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string discount = string.Empty;
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;

            // Only codes starting with the configured prefix are parsed; with an empty setting no
            // code is treated as fresh.
            if ((!string.IsNullOrEmpty(ftm_freshno)) && (itemNo.StartsWith(ftm_freshno)))
            {
                FreshItemParse(ftm_freshno, itemNo.Trim(), out discount, out bFreshItem, out bFreshWgt, out decFreshAmt, out decFreshQty);
                if (bFreshItem)
                {
                    // The parsed code replaces the entered one for querying, while the parsed
                    // amount, quantity and weight flag are carried on to getItemsEx.
                    itemNo = discount;
                }
            }

            // Snapshot taken after the fresh-code rewrite, used later to pick an exact match among
            // several hits.
            string itemNo1 = itemNo;

            IQueryable<InnerItemInfo> queryableItems;
            // placeName only chooses which helper runs; its value is not passed to either.
            if (string.IsNullOrEmpty(placeName))
                queryableItems = GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);
            else
                queryableItems = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, isItemExactMatch);

            var queryWhereExprs = CreateOnItemEnterWhereExpr(queryParams);
            if (queryWhereExprs != null && queryWhereExprs.Count > 0)
            {
                foreach (var expr in queryWhereExprs)
                {
                    // Chained Where calls combine the expressions as AND on the IQueryable, so
                    // they filter before the page cap is applied.
                    queryableItems = queryableItems.Where(expr);
                }
            }

            List<InnerItemInfo> items = queryableItems.Take(popPageSize).ToList();

            /*
            * 情况1：当检查出唯一找到的商品编号时，检查其属性，若属性提示商品不能用于业务时，则提示该消息
            */
            if (items.Count == 1)
            {
                // The type filter only runs on a single hit; with several hits no item is dropped
                // here by code type.
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    //按编码类型筛选,提示信息
                    items = items.Where(info => info.item_no_type != filterItemNoType).ToList();
                    // The sole item had the filtered type, so the message is set and 0 is
                    // returned.
                    if (items.Count == 0)
                    {
                        string itemNoType = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + itemNoType + "】,不允许" + itemNoType + "发生业务！";
                        return 0;
                    }
                }
            }

            // With isCTMOpen the overload that also receives stockNo is used; either way items is
            // replaced by the validated list.
            int result = bCTMOpen ? ValidateItems(items, itemNo, stockNo, out items, ref msg) : ValidateItems(items, itemNo, out items, ref msg);
            if (result == 0)
                return result;
            //检查冗余信息
            var distinctItems = DistinctQueryableItems(items);
            if (distinctItems.Count == 1)
            {
                var item = distinctItems.First();
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, strDiscount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty, item);

                return 1;
            }
            else
            {//窗口里匹配，且排除重复值
                // Picks the hit whose trimmed code equals the entry, e.g. entering 1001 with hits
                // 1001 and 10012 selects 1001; with zero or several equal codes the distinct count
                // is returned instead.
                var distinctItems1 = distinctItems.FindAll(p => p.item_no.Trim() == itemNo1.Trim());
                if (distinctItems1.Count == 1)
                {
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, strDiscount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty, distinctItems1[0]);
                    return 1;
                }
                else
                    return distinctItems.Count;
            }
        }




        /// <summary>
        /// 完善商品的单价和促销价信息
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString((dynamic)queryParams["dBranchNo"]) : "";
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString((dynamic)queryParams["branchNo"]) : "";
            List<PriceDTO> rps = GetSchemePrice(new List<string>() { item.item_no },
              branchNo,
              dBranchNo,
              curBranchNo);
            List<PriceDTO> spRps = getItemPriceBase(new List<string>() { item.item_no },
                stockNo,
                "2");

            // Only the first returned price is used; an empty result leaves the item's existing
            // value unchanged.
            if (rps.Any())
            {
                item.price = rps.First().price;
            }
            if (spRps.Any())
            {
                item.sale_price = spRps.First().price;
            }


        }

    }
}
