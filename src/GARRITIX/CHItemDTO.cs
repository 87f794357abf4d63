using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// An item as a sheet of type CH (复核单: the count of goods received against a distribution sheet) looks it up: descriptions, prices and stock.
    /// </summary>
    public class CHItemDTO : BaseItemDTO
    {
        public string box_conn_qty { get; set; }

        public string product_area { get; set; }

        public decimal? sale_price { get; set; }
    }
}
