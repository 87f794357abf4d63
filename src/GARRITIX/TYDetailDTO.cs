using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// TYDetailDTO
    /// </summary>
    public class TYDetailDTO : BaseBusinessDetailDTO
    {
    
        public decimal? avg_rate { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }

        public string product_area { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? sale_total { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
    }
}
