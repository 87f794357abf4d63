/*
 * Finds items of a stock that match a search text, turns the matching rows into distinct items,
 * fills each item's sale price and weighted average cost from the price service, and maps it to a
 * VSItemDTO. GetLikeQueryableItemsWithItemNameAndPlaceQuery returns a deferred query, while
 * DistinctQueryableItems takes a List, so that query has to be materialized before it is
 * deduplicated. Each distinct item then goes through getItemsEx, which changes the item in place
 * before copying it. Nothing is cached between calls.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VSAppService
    {
        /// <summary>
        /// Builds on GetAllQueryableItemsWithPlaces and only adds a Where clause, so the filter
        /// runs when the caller enumerates the result. With exactMatch a field must equal the
        /// search text once both are trimmed. Without it, a field must contain the text.
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameAndPlaceQuery(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            IQueryable<InnerItemInfo> allItemPlaceQuery = GetAllQueryableItemsWithPlaces(stockNo, curOperId);
            // A null, empty or all-blank itemNo becomes "". Any other value loses its outer
            // spaces, so " A12 " is searched as "A12".
            string queryText = (string.IsNullOrEmpty(itemNo) || string.IsNullOrWhiteSpace(itemNo.Trim())) ? "" : itemNo.Trim();
            // With no search text, every item with a place for this stock is returned unfiltered.
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
                return allItemPlaceQuery;

            if (exactMatch == true)
            {
                // The optional columns are checked for null before Trim is called on them, while
                // item_no and item_name are trimmed without a check. For example, a stored barcode
                // of "6901 " matches the search text "6901".
                allItemPlaceQuery = allItemPlaceQuery
                    .Where(i => i.item_no.Trim() == queryText
                                || (i.item_subno != null && i.item_subno.Trim() == queryText)
                                 || (i.item_supcust != null && i.item_supcust.Trim() == queryText)
                                  || (i.item_rem != null && i.item_rem.Trim() == queryText)
                                   || (i.item_barcode != null && i.item_barcode.Trim() == queryText)
                                   || i.item_name.Trim() == queryText);
            }
            else
            {
                // Column values are not trimmed here, so "A12" is found inside " A12-B" through a
                // substring match on any of the six fields.
                allItemPlaceQuery = allItemPlaceQuery
                  .Where(i => i.item_no.Contains(queryText)
                              || (i.item_subno != null && i.item_subno.Contains(queryText))
                               || (i.item_supcust != null && i.item_supcust.Contains(queryText))
                                || (i.item_rem != null && i.item_rem.Contains(queryText))
                                 || (i.item_barcode != null && i.item_barcode.Contains(queryText))
                                  || i.item_name.Contains(queryText));
            }
            return allItemPlaceQuery;
        }

        /// <summary>
        /// CompletePriceInfo writes sale_price and avg_cost into item, so it must run before
        /// Convert2ItemDTO copies those fields. The DTO passed in is replaced by a new one, and
        /// that new one is returned.
        /// </summary>
        private VSItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, VSItemDTO itemDTO, DistinctInnerItemInfo item)
        {
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);

            itemDTO = Convert2ItemDTO(item);
            return itemDTO;
        }

        /// <summary>
        /// Copies fields one by one, renaming purchase_spec to spec, purchase_tax to tax and
        /// avg_cost to cost_price. Ori_Sale_Price starts out equal to sale_price.
        /// </summary>
        protected VSItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            VSItemDTO vipModelItem = new VSItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,//款
                item_size = item.item_size,//色号
                item_price = item.item_price,
                spec = item.purchase_spec,//数量转换比
                tax = item.purchase_tax,//采购税率
                unit_no = item.unit_no,//单位
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,//库存类型
                price = item.price,
                cost_price = item.avg_cost,//零售成本
                sale_price = item.sale_price,//零售价
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                Ori_Sale_Price = item.sale_price

            };

            return vipModelItem;
        }

        /// <summary>
        /// Both price lookups are keyed by stockNo, which serves as the store number and as the
        /// branch number.
        /// </summary>
        protected void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string branchNo = stockNo;
            string storeNo = stockNo;
            List<PriceDTO> baseItemPriceInfo =
                    _priceSrv.GetItemPriceBase(new List<string>() { item.item_no }, storeNo, "2");

            // Overwrites any sale_price taken from the query with the service's base price.
            // First() throws InvalidOperationException if the service returns an empty list.
            item.sale_price = baseItemPriceInfo.First().price;

            // 加权成本
            List<PriceDTO> avgCostPriceInfo =
                  _priceSrv.GetAvgCost(new List<string>() { item.item_no }, branchNo);

            // Replaces avg_cost with the weighted average cost for the same item and stock. An
            // empty result throws here as well.
            item.avg_cost = avgCostPriceInfo.First().price;
        }
        /// <summary>
        /// Copies each row into a DistinctInnerItemInfo and turns a null sale_price into 0. The
        /// place fields are kept, so whether rows that differ only by place are merged depends on
        /// InnerItemInfoComparer.
        /// </summary>
        protected virtual List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            IEnumerable<DistinctInnerItemInfo> itemList =
                items.Select(i => new DistinctInnerItemInfo()
                {
                    item_no = i.item_no,
                    valid_days = i.valid_days,
                    item_name = i.item_name,
                    item_subno = i.item_subno,
                    item_size = i.item_size,
                    item_price = i.item_price,

                    item_rem = i.item_rem,
                    item_supcust = i.item_supcust,
                    item_clsno = i.item_clsno,
                    item_brand = i.item_brand,
                    unit_no = i.unit_no,

                    pro_code1 = i.pro_code1,
                    pro_code2 = i.pro_code2,
                    pro_code3 = i.pro_code3,
                    pro_code4 = i.pro_code4,
                    pro_code5 = i.pro_code5,

                    pro_code6 = i.pro_code6,
                    pro_code7 = i.pro_code7,
                    pro_code8 = i.pro_code8,
                    pro_code9 = i.pro_code9,
                    main_supcust = i.main_supcust,

                    purchase_spec = i.purchase_spec,
                    shipment_spec = i.shipment_spec,
                    purchase_tax = i.purchase_tax,
                    sale_tax = i.sale_tax,
                    combine_sta = i.combine_sta,

                    item_stock = i.item_stock,
                    status = i.status,
                    stock_type = i.stock_type,
                    branch_no = i.branch_no,
                    sale_flag = i.sale_flag,

                    price = i.price,
                    base_price = i.base_price,
                    sale_price = i.sale_price ?? 0,
                    vip_price = i.vip_price,
                    scheme_price = i.scheme_price,

                    vip_price2 = i.vip_price2,
                    vip_price3 = i.vip_price3,
                    vip_price4 = i.vip_price4,
                    vip_price5 = i.vip_price5,

                    base_price1 = i.base_price1,
                    base_price2 = i.base_price2,
                    base_price3 = i.base_price3,
                    base_price4 = i.base_price4,
                    base_price5 = i.base_price5,
                    base_price6 = i.base_price6,
                    base_price7 = i.base_price7,
                    base_price8 = i.base_price8,

                    product_area = i.product_area,
                    stock_qty = i.stock_qty,
                    avg_cost = i.avg_cost,
                    not_sale_days = i.not_sale_days,
                    place_no = i.place_no,
                    place_name = i.place_name
                });

            // Enumerable.Distinct keeps the first row of each group that the comparer treats as
            // equal, and it keeps the input order.
            return itemList.Distinct(new InnerItemInfoComparer()).ToList();
        }
    }
}
