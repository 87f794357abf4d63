using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// An item of a store stock-take (t_im_check_sum): the stock, the quantity counted, the difference and their values.
    /// </summary>
    public class PDDetailDTO : BaseBusinessDetailDTO
    {
        public decimal? check_qty { get; set; }

        public decimal? balance_qty { get; set; }

        public decimal? in_price { get; set; }

        public decimal? in_amount { get; set; }

        public decimal? sale_amount { get; set; }

        public decimal? stock_amt { get; set; }

        public decimal? stock_sale_amt { get; set; }

        public decimal? check_amt { get; set; }

        public decimal? check_sale_amt { get; set; }

        public string process_status { get; set; }

        public DateTime? valid_date { get; set; }
    }
}
