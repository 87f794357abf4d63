using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// An item found for a stock-take line.
    /// </summary>
    public class PDItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }

        public string product_area { get; set; }
    }
}
