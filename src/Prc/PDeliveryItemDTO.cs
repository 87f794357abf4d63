using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// Same three nullable discounts as the detail DTO, but no converter is applied, so all three
    /// serialize as plain decimals.
    /// </summary>
    public class PDeliveryItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 企划折扣
        /// </summary>
        public decimal? scheme_price { get; set; }

        /// <summary>
        /// 正常折扣
        /// </summary>
        public decimal? plan_scheme_price { get; set; }

        /// <summary>
        /// 差异折扣
        /// </summary>
        public decimal? diff_price { get; set; }

    }
}
