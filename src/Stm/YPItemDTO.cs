using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// An item found for a pre-count line.
    /// </summary>
    public class YPItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }
    }
}
