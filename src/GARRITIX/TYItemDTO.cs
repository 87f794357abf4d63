using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// An item as a sheet of type TY (采购清单: a purchase list) looks it up: descriptions, prices and stock.
    /// </summary>
    public class TYItemDTO : BaseItemDTO
    {
        public string product_area { get; set; }

        public decimal? sale_price { get; set; }
    }
}
