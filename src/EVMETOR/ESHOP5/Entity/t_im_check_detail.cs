/*
 * Describes a stock-count line for an item and barcode, adding real_qty, recheck_qty and stock_qty
 * to what BaseSheetDetail declares. It also holds in and sale prices, check_date and produce/valid
 * dates.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_check_detail : BaseSheetDetail
    {
        public DateTime? check_date { get; set; }
        public decimal? in_price { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public string memo { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? recheck_qty { get; set; }
        /// <summary>
        /// row_id is nullable, so a line can exist without one.
        /// </summary>
        public decimal? row_id { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? stock_qty { get; set; }
        public DateTime? valid_date { get; set; }
    }
}
