using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class USAppService
    {
        private List<SSItemDTO> Convert2ItemDTO_New(List<SSItemDTO> items)
        {
            items.ForEach(i => WsmOrderItems.Convert(Repository, i));
            return items;
        }

        private SSItemDTO Convert2ItemDTO_New(SSItemDTO item)
        {
            return WsmOrderItems.Price(WsmOrderItems.Convert(Repository, item));
        }

        /// <summary>The item's purchase price (of the supplier queryParams["supplyNo"] when it names one), wholesale price and average cost at the stock branch; each kept when none is found.</summary>
        private void CompletePriceInfo_new(SSItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string supplyNo = queryParams != null && queryParams.ContainsKey("supplyNo") ? System.Convert.ToString(queryParams["supplyNo"]) : string.Empty;
            var itemNos = new List<string> { item.item_no };
            PriceDTO basePrice = GetBasePrice(stockNo, supplyNo, itemNos).FirstOrDefault();
            PriceDTO salePrice = getItemPriceBase(itemNos, stockNo, "2").FirstOrDefault();
            PriceDTO avgCost = GetAvgCost(itemNos, stockNo).FirstOrDefault();
            if (basePrice != null)
                item.base_price = basePrice.price;
            if (salePrice != null)
                item.sale_price = salePrice.price;
            if (avgCost != null)
                item.avg_cost = avgCost.price;
        }

        /// <summary>The purchase prices of the items at the branch (of the supplier when one is named), for the sheet service given.</summary>
        private List<PriceDTO> GetBasePrice(USAppService service, string branchNo, string supplyNo, List<string> itemNos)
        {
            return service.GetBasePrice(branchNo, supplyNo, itemNos);
        }
    }
}
