/*
 * Fills the price and stock fields of a ReferenceInfoDTO for one item, reading branchNo, supplyNo
 * and customerNo from queryParams, where a missing key becomes an empty string. The price update
 * takes price, sale_price and base_price from three lookups and copies the price limits from the
 * first customer item row flagged "C", zeroing them when none matches. The stock update sets only
 * stock_qty for the branch.
 */
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {
        public override void UpdatePriceInfoForReferenceInfo(ESHOP5.Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, System.Collections.Generic.Dictionary<string, object> queryParams)
        {
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            dynamic customer_no = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            System.Collections.Generic.List<Domain.Common.Contract.PriceDTO> prices = this.GetValidPrice(branchNo, customer_no, new System.Collections.Generic.List<string> { obj.item_no });
            System.Collections.Generic.List<Domain.Common.Contract.PriceDTO> vipPrices = this.getItemPriceBase(new System.Collections.Generic.List<string> { obj.item_no }, branchNo, "2");
            // When a lookup returns no rows, the field keeps its earlier value, unlike the
            // customer item fields below, which are reset to 0.
            if (prices.Any())
            {
                obj.price = prices.First().price;
            }
            if (vipPrices.Any())
            {
                obj.sale_price = vipPrices.First().price;
            }
            // This must be set before the query is built, because the filter reads obj.customerNo.
            // A missing key gives "", which matches only rows whose supcust_no equals "".
            obj.customerNo = queryParams.ContainsKey("customerNo") ? Convert.ToString(queryParams["customerNo"]) : "";
            var query = this.Repository.t_bd_supcust_item
                        .Where(r => r.item_no == obj.item_no && r.supcust_no == obj.customerNo && r.supcust_flag == "C");
            System.Collections.Generic.List<Domain.Common.Contract.PriceDTO> convertPrices = this.getItemPriceBase(new System.Collections.Generic.List<string> { obj.item_no }, branchNo, "1");
            if (convertPrices.Any())
            {
                obj.base_price = convertPrices.First().price;
            }
            if (query.Any())
            {
                // With several matching rows, only the first is used, and the query sets no
                // ordering.
                var supcust_item = query.First();
                obj.bottom_price = supcust_item.bottom_price;
                obj.top_price = supcust_item.top_price;
                obj.last_price = supcust_item.last_price;
                obj.cust_contract_price = supcust_item.appointed_price;
            }
            else
            {
                obj.bottom_price = 0;
                obj.top_price = 0;
                obj.last_price = 0;
                obj.cust_contract_price = 0;
            }
        }

        public override void UpdateStockInfoForReferenceInfo(Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, System.Collections.Generic.Dictionary<string, object> queryParams)
        {
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // A missing branchNo key passes "" as the branch.
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
        }
    }
}
