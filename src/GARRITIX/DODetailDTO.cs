using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// DODetailDTO
    /// </summary>
    public class DODetailDTO : BaseBusinessDetailDTO
    {
    
        public decimal? avg_rate { get; set; }

        public string branch_no { get; set; }

        public string d_branch_no { get; set; }

        public string item_brandname { get; set; }

        public string item_clsname { get; set; }

        public string item_clsno { get; set; }

        public decimal? my_stock { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        public string oper_id { get; set; }

        public decimal? other_stock { get; set; }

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

        public decimal? vip_price { get; set; }
    }
}
