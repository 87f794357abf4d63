using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// A line of a stock-count sheet (t_im_check_detail): the item and batch, the quantity counted and the stock and prices at the count.
    /// </summary>
    public class CRDetailDTO : BaseBusinessDetailDTO
    {
        public decimal? sale_price { get; set; }

        public decimal? sale_total { get; set; }

        public DateTime? produce_date { get; set; }

        public DateTime? valid_date { get; set; }

        public decimal? valid_days { get; set; }

        public string item_brandname { get; set; }

        public decimal? cr_stock_qty { get; set; }
    }
}
