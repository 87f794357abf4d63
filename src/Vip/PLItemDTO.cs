using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Item as picked into a member plus-price plan, with its retail price.
    /// </summary>
    public class PLItemDTO : BaseItemDTO
    {
        /// <summary>零售价</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
    }
}
