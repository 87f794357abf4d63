/*
 * Looks up the items available to an inventory check at a stock location, and fills in their store
 * sale price and average cost. GetItems reads its options from a query-parameter dictionary and
 * expands a fresh-produce code into an item number. It then builds an item query from
 * GetLikeQueryableItems plus the base filters, caps its size and validates the rows. It returns a
 * match count, and sets itemDTO through getItemsEx only when exactly one item resolves. The
 * Create*WhereExpr helpers all delegate to CreateBaseWhereExpr, and only the import variant passes
 * true. Stock keys may carry a "|checkNo" suffix, which the price methods strip before querying
 * prices.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService
    {
        /// <summary>
        /// 所有商品入口
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out CRItemDTO itemDTO, ref string msg)
        {
            // itemDTO stays null on every path that returns 0 or a count other than 1, so callers
            // must check the return value before using it.
            itemDTO = null;
            #region 默认参数
            // Absent keys fall back to defaults: exact matching off and a cap of 200 rows.
            bool isItemExactMatch = (queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false);

            int popPageSizeSet = (queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200);
            #endregion
            #region 参数
            CRItemDTO itemDTOParam = new CRItemDTO()
            {
                itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "",
                checkNo = queryParams.ContainsKey("checkNo") ? Convert.ToString(queryParams["checkNo"]) : "",
                filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "",
            };
            // With a check number the stock key becomes composite; for example stock "001" with
            // check "C9" gives "001|C9". This composite key is what the item query and getItemsEx
            // receive.
            if (!string.IsNullOrEmpty(itemDTOParam.checkNo))
            {
                stockNo += "|" + itemDTOParam.checkNo;
            }
            #endregion
            // The fresh-produce code prefix comes from the setting pos_plu_freshno.
            string fresh_no = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string itemNo = "";
            bool isxp = false;
            bool isyp = false;
            decimal xpPrice = 0;
            decimal lsPrice = 0;
            // Only codes starting with that prefix are parsed, and the parsed item number replaces
            // the entered code only when isxp comes back true. The other parsed values (isyp,
            // xpPrice, lsPrice) are not used further in this method.
            if (!string.IsNullOrEmpty(fresh_no) && itemDTOParam.itemNo.StartsWith(fresh_no))
            {
                FreshItemParse(fresh_no, itemDTOParam.itemNo.Trim(), out itemNo, out isxp, out isyp, out xpPrice, out lsPrice);
                if (isxp)
                {
                    itemDTOParam.itemNo = itemNo;
                }
            }

            #region 定义基本检索条件
            // Each extra expression is chained with Where, so all of them must hold for a row to
            // stay.
            var queryableItems = GetLikeQueryableItems(stockNo, curOperId, itemDTOParam.itemNo, isItemExactMatch);
            //需要根据itemDTOParam查询条件创建进一步的查询条件      
            var whereExprs = CreateOnItemEnterWhereExpr(queryParams);
            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var whereExpr in whereExprs)
                {
                    queryableItems = queryableItems.Where(whereExpr);
                }
            }
            #endregion

            #region 查询商品入口
            // The cap is applied to raw rows, before type validation and de-duplication, so the
            // final count can be lower than popPageSizeSet.
            var lstItemsRaw = queryableItems.Take(popPageSizeSet).ToList();
            //如果查询到单个商品需要进一步判断是否符合特定类型限制
            if (lstItemsRaw.Count == 1)
            {
                // The item-number-type restriction is checked only when exactly one row came back;
                // with several rows it is not applied here.
                if (!string.IsNullOrEmpty(itemDTOParam.filterItemNoType))
                {
                    lstItemsRaw = lstItemsRaw.Where(x => FilterItemNoTypeExpr(x, itemDTOParam)).ToList();
                    if (lstItemsRaw.Count == 0)
                    {
                        var itemNoTypeDesc = GetItemNoTypeDesc(itemDTOParam.filterItemNoType);
                        msg = "该商品【" + itemDTOParam.itemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                        return 0;
                    }
                }
            }

            #region 验证检索出的商品是否符合商品类型,如果商品为组合商品或服务商品,返回可用的组合商品或服务商品
            List<InnerItemInfo> validItems;
            // When validation fails, 0 is returned with msg as set by ValidateItems.
            var validItemsCount = ValidateItems(lstItemsRaw, itemDTOParam.itemNo, out validItems, ref msg);
            if (validItemsCount == 0)//可用商品验证不通过
                return 0;
            #endregion
            var distinctitems = DistinctQueryableItems(validItems);
            #region 核心逻辑
            if (distinctitems.Count != 1)
            {

                // With several candidates, a single exact item_no match wins; for example, input
                // "1001" matching "1001" and "10011" resolves to "1001" and returns 1. Otherwise
                // the distinct count is returned, which is 0 when no rows remain, and itemDTO is
                // left null.
                var exactMatchItems = distinctitems.FindAll(x => x.item_no == itemDTOParam.itemNo);
                if (exactMatchItems.Count == 1)
                {
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, exactMatchItems[0]);
                    return 1;
                }

                return distinctitems.Count;
            }
            else
            {
                var havingItem = distinctitems.First();
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, havingItem);
                return 1;
            }

            #endregion
            #endregion

        }

        protected List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var lstExpr = CreateBaseWhereExpr(dicQueryParams, false);
            return lstExpr;
        }

        #region 完善价格/成本
        protected void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // A "stock|check" key is looked up at its stock part.
            var storeNo = stockNo.Split('|')[0];
            // Price type "2" is passed as is. First() needs both the price list and the cost list
            // to hold at least one entry, or it throws.
            var priceLst = this._priceSrv.GetItemPriceBase(new List<string>() { item.item_no }, storeNo, "2");
            item.sale_price = priceLst.First().price;
            var avgLst = this._priceSrv.GetAvgCost(new List<string>() { item.item_no }, storeNo);
            item.avg_cost = avgLst.First().price;
        }

        #endregion

        protected List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var lstExpr = CreateBaseWhereExpr(dicQueryParams, false);
            return lstExpr;
        }


        /// <summary>
        /// 用于重新完善门店盘点表中的价格信息（门店售价）
        /// </summary>
        /// <param name="items"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        public void CompletePriceInfo(List<CRDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Prices are fetched in one batch for all items. Items with no matching price row keep
            // their existing sale_price.
            var itemNos = items.Select(p => p.item_no).ToList();
            var storeNo = stockNo.Split('|')[0];
            var priceLst = this._priceSrv.GetItemPriceBase(itemNos, storeNo, "2");
            items.ForEach(p =>
            {
                var price = priceLst.FirstOrDefault(x => x.item_no == p.item_no);
                if (price != null)
                    p.sale_price = Convert.ToDecimal(price.price);
            });
        }
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var lstExpr = CreateBaseWhereExpr(dicQueryParams, true);
            return lstExpr;
        }

        protected IQueryable<InnerItemInfo> GetInQueryableItems(string stockNo, string curOperId, List<string> lstItemNo)
        {
            var queryableItems = GetAllQueryableItemsByBarcode(stockNo, curOperId);

            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                // Each requested value is also treated as a barcode and mapped to its item
                // numbers. An item then matches by item_no, by item_subno or by one of its
                // barcodes. A null or empty list leaves the query unfiltered.
                var itemBarcodes = Repository.t_bd_item_barcode.Where(r => lstItemNo.Contains(r.item_barcode));
                var items = new List<string>();
                if (itemBarcodes.Any())
                {
                    items = itemBarcodes.Select(r => r.item_no).Distinct().ToList();
                }

                queryableItems = queryableItems.Where(i => lstItemNo.Contains(i.item_no) || lstItemNo.Contains(i.item_subno) || items.Contains(i.item_no));
            }
            return queryableItems;
        }



    }

}
