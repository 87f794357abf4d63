using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// Line of a delivery plan. The two discount fields are written through
    /// EvmetorDecimalConverter, but diff_price uses default decimal serialization, so its JSON
    /// format can differ from theirs.
    /// </summary>
    public class PDeliveryDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// 企划折扣
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? scheme_price { get; set; }

        /// <summary>
        /// 正常折扣
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? plan_scheme_price { get; set; }

        /// <summary>
        /// 差异折扣
        /// </summary>
        public decimal? diff_price { get; set; }

    }
}
