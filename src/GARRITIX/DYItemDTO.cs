using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// DYItemDTO
    /// </summary>
    public class DYItemDTO : BaseItemDTO
    {
    
        public string box_conn_qty { get; set; }

        public string item_clsname { get; set; }

        public string item_clsno { get; set; }

        public string main_supcust { get; set; }

        public string main_supcustname { get; set; }

        public int? package_ratio { get; set; }

        public string product_area { get; set; }

        public decimal? sale_price { get; set; }
    }
}
