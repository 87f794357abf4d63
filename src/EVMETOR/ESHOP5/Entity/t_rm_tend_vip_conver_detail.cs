/*
 * Extends BaseSheetDetail with item, quantity, price and date columns. Every added value is
 * nullable, so any of them may be absent on a row.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_tend_vip_conver_detail : BaseSheetDetail
    {
        public DateTime? begin_date { get; set; }
        public string comments { get; set; }
        public DateTime? end_date { get; set; }
        public string item_no { get; set; }
        public decimal? num1 { get; set; }
        public decimal? old_amt { get; set; }
        public decimal? old_qty { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? row_id { get; set; }
        public decimal? sale_price { get; set; }
    }
}
