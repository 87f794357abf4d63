using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// DOItemDTO
    /// </summary>
    public class DOItemDTO : BaseItemDTO
    {
    
        public string box_conn_qty { get; set; }

        public string item_brandname { get; set; }

        public string item_clsname { get; set; }

        public string item_clsno { get; set; }

        public string item_no_type { get; set; }

        public string main_supcust { get; set; }

        public string product_area { get; set; }

        public decimal? sale_price { get; set; }

        public string sup_name { get; set; }

        public string supcust_no { get; set; }

        public decimal? vip_price { get; set; }
    }
}
