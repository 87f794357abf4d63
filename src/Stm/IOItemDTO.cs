using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// An item found for an in/out line.
    /// </summary>
    public class IOItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }

        public string product_area { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }
    }
}
