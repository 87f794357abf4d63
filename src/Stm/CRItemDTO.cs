using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// An item found for a stock-count line, and the lookup it was found by (typed code, count batch, item-type filter).
    /// </summary>
    public class CRItemDTO : BaseItemDTO
    {
        public string itemNo { get; set; }

        public string checkNo { get; set; }

        public string filterItemNoType { get; set; }

        public decimal? sale_price { get; set; }

        public string product_area { get; set; }

        public string item_brandname { get; set; }

        public decimal? cr_stock_qty { get; set; }
    }
}
