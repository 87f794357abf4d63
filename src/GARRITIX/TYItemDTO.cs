using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// TYItemDTO
    /// </summary>
    public class TYItemDTO : BaseItemDTO
    {
    
        public string product_area { get; set; }

        public decimal? sale_price { get; set; }
    }
}
