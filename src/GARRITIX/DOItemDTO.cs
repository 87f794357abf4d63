using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// An item as a sheet of type DO (直调出库单: the distribution centre's shipment to a store) looks it up: descriptions, prices and stock.
    /// </summary>
    public class DOItemDTO : BaseItemDTO
    {
        public string box_conn_qty { get; set; }

        public string item_brandname { get; set; }

        public string item_clsname { get; set; }

        public string item_clsno { get; set; }

        public string item_no_type { get; set; }

        public string main_supcust { get; set; }

        public string product_area { get; set; }

        public decimal? sale_price { get; set; }

        public string sup_name { get; set; }

        public string supcust_no { get; set; }

        public decimal? vip_price { get; set; }
    }
}
