using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// An item as a sheet of type AP (店间调拨（发出）: a store's transfer request to another store) looks it up: descriptions, prices and stock.
    /// </summary>
    public class APItemDTO : BaseItemDTO
    {
        public string box_conn_qty { get; set; }

        public string product_area { get; set; }

        public decimal? sale_price { get; set; }
    }
}
