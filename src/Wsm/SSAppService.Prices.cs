/*
 * Fills purchase (base), average-cost and retail prices onto item DTOs for a stock and supplier,
 * and builds base filter predicates for item queries. Each price kind comes from its own lookup
 * (GetBasePrice, GetAvgCost, getItemPriceBase) and is matched to items by item_no. The single-item
 * overload queries for one item number, while the list overload sends all item numbers to each
 * lookup at once and adds one query for purchase_spec.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService
    {

        /// <summary>
        /// The predicate excluding sale_flag "1" and "2" is always added. A second one requiring
        /// non-zero stock_qty is appended only when filterNonStock exists, is not blank, and
        /// SIConverter.TryBool yields true, so an absent or blank key yields a one-element list.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var _exprLst = new List<Expression<Func<InnerItemInfo, bool>>>();
            Expression<Func<InnerItemInfo, bool>> _expr = t => t.sale_flag != "1" && t.sale_flag != "2";
            _exprLst.Add(_expr);

            if (dicQueryParams.ContainsKey("filterNonStock") && !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString()) && SIConverter.TryBool((dynamic)dicQueryParams["filterNonStock"]))
            {
                _expr = t => t.stock_qty != 0;
                _exprLst.Add(_expr);
            }

            return _exprLst;
        }



        #region 补充价格细节
        /// <summary>
        /// 补全价格信息（单条商品数据）
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // A missing supplyNo key throws here, unlike the list overload, which falls back to an
            // empty string.
            var supplyNo = (string)queryParams["supplyNo"];
            var basePriceInfoLst = GetBasePrice(stockNo, supplyNo, new List<string>() { item.item_no });
            var salePriceInfoLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");//零售价
            var costPriceLst = GetAvgCost(new List<string>() { item.item_no }, stockNo);
            // When a lookup returns nothing, the field keeps its previous value; otherwise the
            // first entry is used.
            if (basePriceInfoLst.Any())
            {
                item.base_price = basePriceInfoLst.First().price;
            }
            if (salePriceInfoLst.Any())
            {
                item.sale_price = salePriceInfoLst.First().price; ;//零售价
            }
            if (costPriceLst.Any())
            {
                item.avg_cost = costPriceLst.First().price;//成本价
            }
        }


        /// <summary>
        /// 补全价格信息（商品数据列表）
        /// </summary>
        public override void CompletePriceInfo(List<SSDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNos = items.Select(p => p.item_no).ToList();
            var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");
            var priceLst = GetBasePrice(stockNo, supplyNo, itemNos);//进价
            var costPriceLst = GetAvgCost(itemNos, stockNo);//成本价
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");//零售价
            // purchase_spec for every item number is fetched in one query, so the loop below
            // matches in memory.
            var spec = this.Repository.t_bd_item_info
                .Where(it => itemNos.Contains(it.item_no))
                .Select(it => new { it.item_no, it.purchase_spec}).ToList();
            items.ForEach(delegate (SSDetailDTO s) {
                var priceInfo = priceLst.Where(t=> t.item_no == s.item_no).FirstOrDefault();
                var costInfo = costPriceLst.Where(t => t.item_no == s.item_no).FirstOrDefault();
                var saleInfo = salePriceLst.Where(t => t.item_no == s.item_no).FirstOrDefault();
                var specInfo = spec.Where(t => t.item_no == s.item_no).FirstOrDefault(); //商品规格,按进货规格取值

                // Items with no matching entry get 0 rather than keeping an older value.
                s.base_price = priceInfo?.price ?? 0;
                s.avg_cost = costInfo?.price ?? 0;
                s.sale_price = saleInfo?.price ?? 0;
                s.purchase_spec = specInfo?.purchase_spec ?? 0;
            });
        }

        public List<PriceDTO> GetValidBasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // This has the same strict supplyNo requirement as the single-item overload.
            var supplyNo = (string)queryParams["supplyNo"];
            var priceLst = base.GetBasePrice(branchNo, supplyNo, itemNos);
            return priceLst;
        }
        #endregion
    }
}
