/*
 * Purchase-return overrides of the shared item-handling hooks. They build the export file name,
 * fill price, sale price and average cost on one looked-up item, and give the scan and select-item
 * queries the same base filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService

    {

        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // The name is the base detail-export file name with a fixed Chinese prefix added in
            // front.
            string name = base.GenerateItemDetailsExportFileName(sheetNo);
            name = "采购退货" + name;
            return name;
        }



        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The item is left unchanged when it is null, has no item_no, or no operator id is
            // given.
            if (item == null || string.IsNullOrEmpty(item.item_no) || string.IsNullOrEmpty(curOperId))
                return;
            var itemNos = new List<string>() { item.item_no };
            // The supplier comes from the "supplyNo" query parameter and is empty when that key is
            // absent.
            var supply_no = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var ValidPrices = new List<PriceDTO>();
            var salePrices = new List<PriceDTO>();
            var validpricesdlr = new List<PriceDTON>();
            var avgCost = new List<PriceDTO>();
            ValidPrices = GetValidPrice(stockNo, supply_no, itemNos);

            try
            {
                // If this lookup throws, validpricesdlr stays the empty list, so the price from
                // GetValidPrice is kept.
                validpricesdlr = GetValidPriceAfterPF(stockNo, supply_no, itemNos);
            }
            catch (Exception ex)
            {
                  
            }
            salePrices = getItemPriceBase(itemNos, stockNo, "2");
            avgCost = GetAvgCost(itemNos, stockNo);
            // The order matters: the valid price is set first, then overwritten by the after-PF
            // price when that price is non-null. Each lookup takes the first entry whose item_no
            // matches.
            if (ValidPrices != null && ValidPrices.Count > 0)
                item.price = ValidPrices.First(p => p.item_no == item.item_no).price;
            if (validpricesdlr != null && validpricesdlr.Count > 0&&validpricesdlr.First(p => p.item_no == item.item_no).price!=null)
                item.price = validpricesdlr.First(p => p.item_no == item.item_no).price;
            if (salePrices != null && salePrices.Count > 0)
                item.sale_price = salePrices.First(p => p.item_no == item.item_no).price;
            if (avgCost != null && avgCost.Count > 0)
                item.avg_cost = avgCost.First(p => p.item_no == item.item_no).price;
            // The branch number is stored only after all lookups succeed.
            _curBranchNo = curBranchNo;
        }

        /// <summary>
        /// 扫码查询条件
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Scan and select-item both delegate to CreateBaseWhereExpr, so they filter
            // identically.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 选品带出物料查询条件列表
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
    }
}
