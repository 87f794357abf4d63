using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// An item as a sheet of type TO (试用品出库: a trial-goods issue) looks it up: descriptions, prices and stock.
    /// </summary>
    public class TOItemDTO : BaseItemDTO
    {
        public string product_area { get; set; }

        public decimal? sale_price { get; set; }
    }
}
