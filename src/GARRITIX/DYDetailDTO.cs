using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// DYDetailDTO
    /// </summary>
    public class DYDetailDTO : BaseBusinessDetailDTO
    {
    
        public decimal? avg_rate { get; set; }

        public string box_conn_qty { get; set; }

        public string d_branch_no { get; set; }

        public decimal? dyqty { get; set; }

        public string item_clsname { get; set; }

        public string item_clsno { get; set; }

        public string main_supcust { get; set; }

        public string main_supcustname { get; set; }

        public decimal? my_stock { get; set; }

        public decimal? on_the_way_stock { get; set; }

        public decimal? other_stock { get; set; }

        public int? package_ratio { get; set; }

        public string place_name { get; set; }

        public string place_no { get; set; }

        public decimal? po_large_qty { get; set; }

        public decimal? po_price { get; set; }

        public decimal? po_real_qty { get; set; }

        public decimal? po_send_qty { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }

        public string product_area { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? sale_total { get; set; }

        public decimal? send_qty { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
    }
}
