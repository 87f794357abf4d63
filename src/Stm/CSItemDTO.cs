using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// An item found for a combine/split line.
    /// </summary>
    public class CSItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }

        public string product_area { get; set; }
    }
}
