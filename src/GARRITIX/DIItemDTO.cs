using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// DIItemDTO
    /// </summary>
    public class DIItemDTO : BaseItemDTO
    {
    
        public string box_conn_qty { get; set; }

        public string item_brandname { get; set; }

        public string item_clsname { get; set; }

        public string product_area { get; set; }

        public decimal? sale_price { get; set; }
    }
}
