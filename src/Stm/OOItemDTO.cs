using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// An item found for a transfer-out line.
    /// </summary>
    public class OOItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }

        public string product_area { get; set; }

        public string box_conn_qty { get; set; }

        public string item_no_type { get; set; }
    }
}
