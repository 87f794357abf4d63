using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// A line of a price/cost change sheet (t_pc_price_flow_detail): the item's prices and cost before and after the change.
    /// </summary>
    public class PCDetailDTO : BaseBusinessDetailDTO
    {
        public decimal? old_price { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? after_sale_price { get; set; }

        public decimal? purchase_price { get; set; }

        public decimal? price_diff { get; set; }

        public decimal? avg_cost { get; set; }

        public decimal? after_avg_cost { get; set; }

        public decimal? b_price { get; set; }

        public decimal? after_b_price { get; set; }

        public decimal? cost_rate { get; set; }

        public decimal? after_cost_rate { get; set; }

        public decimal? exchange_limit_qty { get; set; }
    }
}
