/*
 * Describes a line of a comb_split sheet, giving item, barcode, qty, hide_qty, price and
 * produce/valid dates on top of BaseSheetDetail. Every numeric and date column is nullable.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_comb_split_detail : BaseSheetDetail
    {
        public decimal? hide_qty { get; set; }
        public string item_barcode { get; set; }
        public string item_no { get; set; }
        public string memo { get; set; }
        public decimal? price { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? qty { get; set; }
        public decimal? row_id { get; set; }
        public DateTime? valid_date { get; set; }
    }
}
