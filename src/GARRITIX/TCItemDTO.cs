using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// An item as a sheet of type TC (试用仓调拨: a trial-warehouse transfer) looks it up: descriptions, prices and stock.
    /// </summary>
    public class TCItemDTO : BaseItemDTO
    {
        public string product_area { get; set; }

        public decimal? sale_price { get; set; }
    }
}
