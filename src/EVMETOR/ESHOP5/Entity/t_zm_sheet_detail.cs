/*
 * Sheet line deriving from BaseBusinessDetail that adds nullable decimal quantities, prices and
 * amounts, two dates and string codes. sale_total is a string although send_amt and sub_amt beside
 * it are decimals, so a query cannot sum it without a conversion.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_zm_sheet_detail : BaseBusinessDetail
    {
        public string item_barcode { get; set; }
        public decimal? large_qty { get; set; }
        public string memo { get; set; }
        public decimal? orgi_price { get; set; }
        public decimal? package_ratio { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? sale_price { get; set; }
        public string sale_total { get; set; }
        public decimal? send_amt { get; set; }
        public decimal? send_qty { get; set; }
        public string stock_type { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? tax { get; set; }
        public DateTime? valid_date { get; set; }
        public decimal? valid_price { get; set; }
    }
}
