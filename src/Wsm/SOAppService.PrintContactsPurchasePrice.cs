using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService
    {
        /// <summary>客户资料 for the printed sheet: the customer's address and phone (the mobile when it has one); empty when no customer (flag "C") has that number.</summary>
        public Dictionary<string, string> clientDetail(string custNo)
        {
            return WsmPrintInfo.Customer(Repository, custNo);
        }

        /// <summary>仓库资料 for the printed sheet: the branch's address and phone; empty when no branch has that number.</summary>
        public Dictionary<string, string> branchDetail(string branchNo)
        {
            return WsmPrintInfo.Branch(Repository, branchNo);
        }

        /// <summary>
        /// 标准进价 of the line's item at the stock branch: the supplier's price when a supplier is named and prices the
        /// item there, else the item's purchase price of the branch. The purchase spec (the pieces of a package) is the
        /// caller's and prices stay per piece.
        /// </summary>
        private decimal? getItemPurchasePriceBase(SODetailDTO item, string stockNo, string supplyNo, decimal? purchaseSpec)
        {
            var itemNos = new List<string> { item.item_no };
            PriceDTO price = string.IsNullOrEmpty(supplyNo) ? null : GetBasePrice(stockNo, supplyNo, itemNos).FirstOrDefault(p => p.price.HasValue);
            if (price == null)
                price = getItemPriceBase(itemNos, stockNo, "0").FirstOrDefault();
            return price == null ? null : price.price;
        }

        /// <summary>The price of the item in the list (null when the list holds none).</summary>
        private decimal? getPriceFromLst(List<PriceDTO> prices, string itemNo)
        {
            PriceDTO price = prices == null ? null : prices.FirstOrDefault(p => p.item_no == itemNo);
            return price == null ? null : price.price;
        }
    }
}
