using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// An item found for a price/cost change line.
    /// </summary>
    public class PCItemDTO : BaseItemDTO
    {
        public decimal? old_price { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? purchase_price { get; set; }

        public decimal? price_diff { get; set; }
    }
}
