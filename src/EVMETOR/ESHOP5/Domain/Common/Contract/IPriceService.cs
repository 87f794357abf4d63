using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Domain.Common.Contract
{
    /// <summary>
    /// Item prices of a branch.
    /// </summary>
    public interface IPriceService
    {
        /// <summary>
        /// One price per item of the list, of the given kind: "0" purchase price, "1" wholesale
        /// price, "2" sale price, "3" cost price, "X" promotion price, else the sale price.
        /// Items unknown to t_bd_item_info are left out.
        /// </summary>
        List<PriceDTO> GetItemPriceBase(List<string> itemNos, string branchNo, string priceType);

        /// <summary>
        /// The moving average cost of each item of the list at the branch.
        /// </summary>
        List<PriceDTO> GetAvgCost(List<string> itemNos, string branchNo);
    }
}
