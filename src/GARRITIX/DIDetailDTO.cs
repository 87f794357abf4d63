using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// DIDetailDTO
    /// </summary>
    public class DIDetailDTO : BaseBusinessDetailDTO
    {
    
        public decimal? avg_rate { get; set; }

        public string box_conn_qty { get; set; }

        public decimal? cost_total { get; set; }

        public string item_brandname { get; set; }

        public string item_clsname { get; set; }

        public decimal? not_tax_amt { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? sale_total { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
    }
}
