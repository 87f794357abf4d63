/*
 * Bill info query options; 1, 2 and 4 are separate bits that can be combined with OR, and 0 is the
 * default.
 */
namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public enum BillInfoQueryLimit : int
    {
        /// <summary>
        /// 默认查询销售小票以及费用小票
        /// </summary>
        DefaultOnlySaleAndPay = 0,
        /// <summary>
        /// 查询时包含退货小票
        /// </summary>
        IncludeReturnTotal = 1,

        NotDefined1 = 2,        
        NotDefined2 = 4
    }

   
}
