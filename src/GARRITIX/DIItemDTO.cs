using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// An item as a sheet of type DI (配货入库单: a store's receipt of distributed goods) looks it up: descriptions, prices and stock.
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
