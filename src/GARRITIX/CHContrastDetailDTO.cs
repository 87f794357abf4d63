using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// A line of the CH 对单: the voucher's quantity (orgi_qty) and the sheet's (real_qty) of an item, barcode and
    /// date at a place; qty_err is 1 when they differ.
    /// </summary>
    public class CHContrastDetailDTO
    {
        public string item_no { get; set; }

        public string item_subno { get; set; }

        public string item_name { get; set; }

        public string item_barcode { get; set; }

        public decimal? orgi_qty { get; set; }

        public decimal? real_qty { get; set; }

        public int? qty_err { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        public string unit_no { get; set; }

        public string item_size { get; set; }

        public string place_no { get; set; }

        public string place_name { get; set; }
    }
}
