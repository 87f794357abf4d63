using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// A line of a sheet of type AP, 店间调拨（发出）: a store's transfer request to another store: the item, its quantities, prices and amounts.
    /// </summary>
    public class APDetailDTO : BaseBusinessDetailDTO
    {
        public decimal? avg_rate { get; set; }

        public string box_conn_qty { get; set; }

        public decimal? my_stock { get; set; }

        public decimal? num { get; set; }

        public decimal? other_stock { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }

        public string product_area { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? sale_total { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
    }
}
