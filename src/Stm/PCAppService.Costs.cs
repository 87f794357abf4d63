using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class PCAppService
    {
        /// <summary>
        /// The moving average cost of the items at the branch (GetAvgCost) with each item's purchase
        /// tax rate; one row per known item.
        /// </summary>
        protected List<AvgCostInfo> GetAvgCost2(List<string> itemNos, string branchNo)
        {
            List<PriceDTO> costs = GetAvgCost(itemNos, branchNo);
            List<string> known = costs.Select(c => c.item_no).ToList();
            Dictionary<string, decimal?> taxes = Repository.t_bd_item_info.Where(i => known.Contains(i.item_no))
                .Select(i => new { i.item_no, i.purchase_tax }).ToList().ToDictionary(i => i.item_no, i => i.purchase_tax);
            return costs.Select(c => new AvgCostInfo
            {
                item_no = c.item_no,
                avgCost = c.price,
                taxRate = taxes.ContainsKey(c.item_no) ? taxes[c.item_no] : null
            }).ToList();
        }

        /// <summary>The item's stock at each stock location, with the branch it belongs to.</summary>
        protected List<BranchStock> GetItemStock(string itemNo)
        {
            return new POItemService().GetItemStock(itemNo);
        }
    }
}
