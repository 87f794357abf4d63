using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MIAppService
    {
        /// <summary>
        /// The sheet's lines with their items, the stock and average cost at the sheet's branch,
        /// the sale amount (sale price × quantity) and the tax held in the line amount.
        /// </summary>
        public List<MIDetailDTO> GetDetailBySql(string sheet_no)
        {
            List<MIDetailDTO> details = SheetDetailQuery.Read<MIDetailDTO>(Repository, sheet_no);
            foreach (var d in details)
            {
                d.sale_total = d.sale_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                d.tax_amt = SheetDetailQuery.TaxOf(d.sub_amt, d.tax);
            }
            return details;
        }

        /// <summary>
        /// Puts the item's price of the list (the purchase price the item pickers ask for) on
        /// the line; an item the list does not hold keeps its price.
        /// </summary>
        private static void FillItemPrice(MIDetailDTO item, List<PriceDTO> prices)
        {
            PriceDTO price = prices.FirstOrDefault(p => p.item_no == item.item_no);
            if (price != null)
                item.price = price.price;
        }
    }
}
