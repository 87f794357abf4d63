/*
 * Item record for this module that adds price, place, packaging, class, brand, area, English name
 * and supplier fields to BaseItemDTO. Each numeric field is nullable, so an absent value stays
 * null rather than becoming zero.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class GFItemDTO: BaseItemDTO
    {
        public decimal? sale_price { get; set; }

        public string place_no { get; set; }

        public string place_name { get; set; }

        public int? package_ratio { get; set; }

        public decimal? purchase_spec { get; set; }

        public string item_clsname { get; set; }

        public string item_brandname { get; set; }

        public string product_area { get; set; }

        public string item_englishname { get; set; }

        public string main_supcust { get; set; }

        public string box_conn_qty { get; set; }
    }
}
