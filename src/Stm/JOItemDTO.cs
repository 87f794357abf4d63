using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// An item found for a loss line.
    /// </summary>
    public class JOItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }

        public string product_area { get; set; }

        public string box_conn_qty { get; set; }

        public string sup_no { get; set; }

        public string sup_name { get; set; }
    }
}
