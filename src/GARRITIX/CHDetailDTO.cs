using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// CHDetailDTO
    /// </summary>
    public class CHDetailDTO : BaseBusinessDetailDTO
    {
    
        public decimal? avg_rate { get; set; }

        public string box_conn_qty { get; set; }

        public string place_name { get; set; }

        public string place_no { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }

        public string product_area { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? sale_total { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        public decimal? valid_days { get; set; }
    }
}
