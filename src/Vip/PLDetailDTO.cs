using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One item of a member plus-price plan: the item and the price plus members pay for it.
    /// </summary>
    public class PLDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>PLUS价格</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? plus_price { get; set; }

        /// <summary>零售价</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }

        /// <summary>品牌名称</summary>
        public string item_brandname { get; set; }

        /// <summary>类别名称</summary>
        public string item_clsname { get; set; }
    }
}
