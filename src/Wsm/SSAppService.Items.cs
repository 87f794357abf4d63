using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService
    {
        /// <summary>订单商品: the items found for the order, each as WsmOrderItems.Convert makes it (changed in place).</summary>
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

        /// <summary>Whether the item may be ordered under the item-type filter: its type (combine_sta) is not one of the filtered types.</summary>
        private bool FilterItemNo(SSItemDTO item, string filterItemNoType)
        {
            return item.combine_sta == null || !filterItemNoType.Contains(item.combine_sta);
        }
    }

    /// <summary>
    /// The order item of the wholesale orders (SS/US) as the sheet shows it: cost from the average cost, tax from the sale
    /// tax, spec from the purchase spec, the class and brand names, the package ratio, and the price per package.
    /// </summary>
    internal static class WsmOrderItems
    {
        public static SSItemDTO Convert(EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository repository, SSItemDTO item)
        {
            item.cost_price = item.avg_cost ?? 0;
            item.tax = item.sale_tax;
            item.cost_amt = 0;
            item.spec = item.purchase_spec;
            item.com_price = (item.valid_price ?? 0) * (item.spec ?? 1);
            if (string.IsNullOrEmpty(item.item_clsname))
                item.item_clsname = repository.t_bd_item_cls.Where(c => c.item_clsno == item.item_clsno).Select(c => c.item_clsname).FirstOrDefault() ?? string.Empty;
            if (string.IsNullOrEmpty(item.item_brandname))
                item.item_brandname = repository.t_bd_item_brand.Where(b => b.item_brand == item.item_brand).Select(b => b.item_brandname).FirstOrDefault() ?? string.Empty;
            if (item.package_ratio == null)
                item.package_ratio = repository.t_bd_item_info.Where(i => i.item_no == item.item_no).Select(i => i.package_ratio).FirstOrDefault();
            return item;
        }

        /// <summary>The item entered on its own gets its price: the wholesale price, times the discount (num1) when one is given.</summary>
        public static SSItemDTO Price(SSItemDTO item)
        {
            item.valid_price = item.num1 == null ? item.base_price : item.base_price * item.num1;
            item.com_price = (item.valid_price ?? 0) * (item.spec ?? 1);
            return item;
        }
    }
}
