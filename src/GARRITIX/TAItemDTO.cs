using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// An item as a sheet of type TA (退单: a trial-goods return) looks it up: descriptions, prices and stock.
    /// </summary>
    public class TAItemDTO : BaseItemDTO
    {
        public string product_area { get; set; }

        public decimal? sale_price { get; set; }
    }
}
