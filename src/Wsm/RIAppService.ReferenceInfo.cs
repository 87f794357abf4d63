/*
 * Fills one ReferenceInfoDTO for a single item with prices, customer price limits, branch stock
 * and price history, reading branch, supplier and customer keys from queryParams. Each of the
 * three overrides fills its own fields independently and shares nothing but the repository and
 * helper methods, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain; 
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RIAppService
    {
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj,string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key gives an empty string rather than an exception, and the same holds for
            // supplyNo and customerNo.
            string branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            string supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "");
            List<PriceDTO> priceList = GetValidPrice(branchNo, supplyNo, "SO", new List<string>() { obj.item_no });
            //批发配置信息
            List<PriceDTO> priceWsprcList = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");

            var customerNo = Convert.ToString(queryParams.ContainsKey("customerNo") ? Convert.ToString(queryParams["customerNo"]) : "");

            // When a lookup returns nothing, the field keeps whatever value it already had; when
            // it returns several rows, only the first is used.
            if (priceList.Any())
            {
                obj.price = priceList.First().price;
            }
            if (priceWsprcList.Any())
            {
                obj.sale_price = priceWsprcList.First().price;
            }

            // The base price is keyed by the query branch and customer, not by loginBranchNo.
            var basePriceList = GetBasePrice(branchNo, customerNo, new List<string>() { obj.item_no });

            if (basePriceList!= null && basePriceList.Count>0 )
            {
                obj.base_price = basePriceList.First().price;
            }

            // 8. 买量限价信息
            var supcustItemList = Repository.t_bd_supcust_item.Where(r => r.item_no == obj.item_no && r.supcust_no == customerNo && r.supcust_flag == "C");
            // Unlike the prices above, a missing customer-item row resets all three limits to zero
            // instead of leaving them unchanged.
            if (supcustItemList.Any())
            {
                var supcustItemEntity = supcustItemList.First();
                obj.bottom_price = supcustItemEntity.bottom_price;
                obj.top_price = supcustItemEntity.top_price;
                obj.last_price = supcustItemEntity.last_price;
            }
            else
            {
                obj.bottom_price = 0m;
                obj.top_price = 0m;
                obj.last_price = 0m;
            }
        }
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj,string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");

            // If queryParams has no branchNo, the stock lookup is made with an empty branch
            // number.
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// 获取货号历史价格
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public override void UpdateHistoryPriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // These keys are indexed directly, so a missing one throws KeyNotFoundException, and
            // each value must expose ToObject<string> at runtime or dynamic binding fails; the
            // item comes from itemNo here, not from obj.item_no.
            string itemNo = ((dynamic)queryParams["itemNo"]).ToObject<string>();
            string branchNo = ((dynamic)queryParams["branchNo"]).ToObject<string>();
            string SupcustNo = ((dynamic)queryParams["SupcustNo"]).ToObject<string>();
            obj.HistoryPrice = GetHistoryPrice(itemNo, "SO", SupcustNo, branchNo);
        }
    }
}
