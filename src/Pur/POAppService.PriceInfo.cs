/*
 * Fills purchase-order lines with purchase price, sale price and, for lists, average cost, and
 * exposes purchase-order settings. Price starts from the first type "2" entry of GetValidPrice.
 * When the "pur_no_pf" system value is "0", a type "2" or "6" entry from GetValidPriceAfterPF with
 * a value replaces it. Sale price comes from type "2" entries of getItemPriceBase. The scan,
 * select and import filters all reuse CreateBaseWhereExpr, and each setting property asks
 * _poSetSrv on every read.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService
    {
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Nothing is filled when the item is null, has no item_no, or no operator id is given.
            if (item == null || string.IsNullOrEmpty(item.item_no) || string.IsNullOrEmpty(curOperId)) return;
            var itemNoList = new List<string> { item.item_no };
            // queryParams must not be null, since ContainsKey is called on it; a missing
            // "supplyNo" key gives an empty supplier number.
            dynamic supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var priceLst = new List<PriceDTO>();
            var salePriceLst = new List<PriceDTO>();
            var pfPriceLst = new List<PriceDTON>();
            priceLst = this.GetValidPrice(stockNo, supplyNo, itemNoList);

            // Any exception from the lookup is swallowed, so pfPriceLst stays the empty list
            // created above and the item keeps the supplier-agreement price.
            if (_sysSrv.GetSystemValByVarId("pur_no_pf", "0", true) == "0")
            {
                try
                {
                    pfPriceLst = this.GetValidPriceAfterPF(stockNo, supplyNo, itemNoList);
                }
                catch (Exception ex) { }
            }

            salePriceLst = this.getItemPriceBase(itemNoList, stockNo, "2");
            
            // Only the first type "2" entry counts; with none, item.price keeps whatever value it
            // already had.
            if (priceLst != null && priceLst.Count > 0 && priceLst.Any(p => p.price_type == "2"))
                item.price = priceLst.First(p => p.price_type == "2").price;
            if (pfPriceLst != null && pfPriceLst.Count > 0 && pfPriceLst.Any(p => p.price_type == "2" || p.price_type == "6"))
            {
                // A list with no type "2" or "6" entry is skipped. When found, a non-null value
                // overrides the supplier-agreement price set just before.
                var pf = pfPriceLst.First(p => p.price_type == "2" || p.price_type == "6").price;
                if (pf.HasValue)
                    item.price = pf;
            }
            // An empty or null sale price list leaves item.sale_price unchanged.
            if (salePriceLst != null && salePriceLst.Count > 0)
                item.sale_price = salePriceLst.First(p => p.price_type == "2").price;
        }

        /// <summary>
        /// Scanning uses exactly the base filters, with no extra conditions.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Each price source is queried once for all item numbers, and each line then picks its own
        /// entries by item_no. Lines that share an item_no get the same values.
        /// </summary>
        public override void CompletePriceInfo(List<PODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId)) return;
            var itemNoList = items.Select(p => p.item_no).ToList();
            dynamic supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var priceLst = new List<PriceDTO>();
            var salePriceLst = new List<PriceDTO>();
            var costPriceList = new List<PriceDTO>();
            var pfPriceLst = new List<PriceDTON>();

            // supplyNo is dynamic, so this call is bound at run time.
            priceLst = this.GetValidPrice(stockNo, supplyNo, itemNoList);

            if (_sysSrv.GetSystemValByVarId("pur_no_pf", "0", true) == "0")
            {
                try
                {
                    pfPriceLst = this.GetValidPriceAfterPF(stockNo, supplyNo, itemNoList);
                }
                catch (Exception ex) { }
            }

            salePriceLst = this.getItemPriceBase(itemNoList, stockNo, "2");
            costPriceList = this.GetAvgCost(itemNoList, stockNo);

            // Steps run per line in a fixed order: agreement price, then the PF override, then
            // sale price, then average cost. For example, an agreement price of 10 and a PF entry
            // of 9.5 give 9.5. If the PF price is null, the line keeps 10. A line with no match in
            // any list keeps its existing value.
            items.ForEach(item =>
            {

                if (priceLst != null && priceLst.Count > 0)
                {
                    var _p = priceLst.FirstOrDefault(p => p.price_type == "2" && p.item_no == item.item_no);
                    if (_p != null)
                    {
                        item.price = _p.price;
                    }
                }

                if (pfPriceLst != null && pfPriceLst.Count > 0)
                {
                    var _pf = pfPriceLst.FirstOrDefault(p => (p.price_type == "2" || p.price_type == "6") && p.item_no == item.item_no);
                    if (_pf != null)
                    {
                        if (_pf.price.HasValue)
                            item.price = _pf.price;
                    }
                }

                if (salePriceLst != null && salePriceLst.Count > 0)
                {
                    var _s = salePriceLst.FirstOrDefault(p => p.price_type == "2" && p.item_no == item.item_no);
                    if (_s != null)
                        item.sale_price = _s.price;
                }

                // Average cost is read only from type "6" entries of GetAvgCost.
                if (costPriceList != null && costPriceList.Count > 0)
                {
                    var _c = costPriceList.FirstOrDefault(p => p.price_type == "6" && p.item_no == item.item_no);
                    if (_c != null)
                        item.avg_cost = _c.price;
                }
            });

        }



        /// <summary>
        /// Imported rows are filtered by the same base conditions as scan and select.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        /// <summary>
        /// 采购订单有效期
        /// </summary>
        public int POValidDay
        {
            // Nothing is cached here, so a change in the purchase settings shows on the next read
            // of any of these properties.
            get { return _poSetSrv.POValidDay(); }
        }

        /// <summary>
        /// 采用主供应商
        /// </summary>
        public bool UseMainSupply
        {
            get { return _poSetSrv.UseMainSupply(); }
        }

        /// <summary>
        /// 入库价大于成本价时提示
        /// </summary>
        public bool PromptInPriceLargerCost
        {
            get { return _poSetSrv.PromptInPriceLargerCost(); }
        }

        /// <summary>
        /// 入库价大于配货指导价时提示
        /// </summary>
        public bool PromptInPriceLargerInfoIn
        {
            get { return _poSetSrv.PromptInPriceLargerInfoIn(); }
        }

        /// <summary>
        /// 自动计算价格
        /// </summary>
        public bool AutoCalcPrice
        {
            get { return _poSetSrv.AutoCalcPrice(); }
        }

        /// <summary>
        /// 忽略批次
        /// </summary>
        public bool IgnoreItemBatch
        {
            // Like the other settings, this is read from _poSetSrv on each access.
            get { return _poSetSrv.IgnoreItemBatch(); }
        }




    }
}
