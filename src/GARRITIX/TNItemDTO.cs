using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// An item as a sheet of type TN (正品转试用品: goods turned into trial goods) looks it up: descriptions, prices and stock.
    /// </summary>
    public class TNItemDTO : BaseItemDTO
    {
        public string product_area { get; set; }

        public decimal? sale_price { get; set; }
    }
}
