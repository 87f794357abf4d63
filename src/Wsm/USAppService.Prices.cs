/*
 * Fills price fields on item query results and builds the base filters for item lookups. Each
 * price is read through GetBasePrice (supplier base purchase price), getItemPriceBase with type
 * "2" (retail price) and GetAvgCost (average cost), all scoped to a stock or branch number. The
 * batch overload runs each lookup once for all item numbers and matches the results back in memory
 * by item_no.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class USAppService
    {
        /// <summary>
        /// Returns a list of predicates rather than one combined expression. The sale_flag filter
        /// is always added. The stock filter is added only when filterNonStock is present,
        /// non-blank and TryBool yields true. For example, "true" gives two predicates, while a
        /// missing or blank value gives one.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> res = new List<Expression<Func<InnerItemInfo, bool>>>();

            /**
             * 批发UN库存模式下（准确的说是非独立经营店），不能查询停购、禁销（通过包装物上的店内标签后查询不到）。
             */
            res.Add(
                t => t.sale_flag != "1" && t.sale_flag != "2"
                );


            /**非库存商品的在表里没有记录，根据是否有值判断前端是否要求过滤非库存/
             * 过滤方式*/

            if (dicQueryParams.ContainsKey("filterNonStock")
                && !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString())
                && SIConverter.TryBool(dicQueryParams["filterNonStock"]))
            {
                //过滤非库存商品
                res.Add(
                    t => t.stock_qty != 0
                    );
            }

            return res;

        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo)
        {
            // Reads the key directly, so a query without supplyNo throws here, unlike the batch
            // overload.
            string supplierNo = queryParams["supplyNo"];

            //门店基本进价
            List<PriceDTO> priceLst = this.GetBasePrice(stockNo, supplierNo, new List<string>() { item.item_no });
            // Only the first result is used for the single item. With no result, base_price keeps
            // whatever value it already had.
            if (priceLst.Any()) 
                item.base_price = priceLst.First().price;

            //零售价
            List<PriceDTO> salePriceLst = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (salePriceLst.Any())
                item.sale_price = salePriceLst.First().price;

            //平均成本价
            List<PriceDTO> avgCostLst = this.GetAvgCost(new List<string>() { item.item_no }, stockNo);
            if (avgCostLst.Any())
                item.avg_cost = avgCostLst.First().price;
        }

        public override void CompletePriceInfo(List<SSDetailDTO> items, string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo)
        {
            var itemNos = items.Select(p => p.item_no).ToList();

            // A missing supplyNo becomes an empty string instead of throwing.
            string supplierNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";

            //门店基本进价
            var priceLst = this.GetBasePrice(stockNo, supplierNo, itemNos);

            // Average cost, fetched for all items at once like the other lookups.
            var costPriceLst = this.GetAvgCost(itemNos, stockNo);

            //零售价
            var salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");

            //规格信息
            var spec = this.Repository
                .t_bd_item_info
                .Where(e => itemNos.Contains(e.item_no))
                .Select(it => new { item_no = it.item_no, purchase_spec = it.purchase_spec }).ToList();

            // Each item scans every result list linearly and takes the first match by item_no. An
            // item with no match in a list keeps its existing value for that field.
            items.ForEach(p =>
            {
                //基本进价
                var tmpPri = priceLst.Where(e => e.ItemNo == p.item_no).FirstOrDefault();
                if (tmpPri != null)
                { p.base_price = tmpPri.price; }

                var tmpCostPri = costPriceLst.Where(e => e.ItemNo == p.item_no).FirstOrDefault();
                if (tmpCostPri != null)
                { p.avg_cost = tmpCostPri.price; }


                //零售价
                var tmpSalePri = salePriceLst.Where(e => e.ItemNo == p.item_no).FirstOrDefault();
                if (tmpSalePri != null)
                { p.sale_price = tmpSalePri.price; }

                //规格包装
                var tmpSpec = spec.Where(e => e.item_no == p.item_no).FirstOrDefault();
                if (null != tmpSpec)
                {
                    // The spec shown is the purchase spec from the item master table, not a sales
                    // spec.
                    p.spec = tmpSpec.purchase_spec;
                }
            });
        }


        /// <summary>
        /// 查询有效的单品的进价主要目的是为了：
        /// 便利店的批发销售
        /// 
        /// 该地方查询到的价格是为了传递到前端供收银人员参考。
        /// 
        /// 2015年08月23日22:36:48
        /// </summary>
        /// <returns></returns>
        public List<PriceDTO> GetValidBasePrice(string branchNo, Dictionary<string, dynamic> queryParams, List<string> itemNos)
        {
            // Requires supplyNo like the single-item overload and forwards straight to
            // GetBasePrice, so the result is neither filtered nor reordered.
            string supplierNo = queryParams["supplyNo"];
            List<PriceDTO> basePrice =
                GetBasePrice(branchNo, supplierNo, itemNos);
            return basePrice;
        }

    }
}
