/*
 * Response that returns the stock rows found by a stock query as a list of StockRemainProp.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public class StockQtyGetResponse: ApiResponse
    {
        public List<StockRemainProp> Stocks { get; set; }
    }
}
