/*
 * Describes an ms sheet line adding bom_no, branch_no, order and real quantities, large_qty, orgi,
 * sale and valid prices, sub_amt, tax and produce_date to BaseBusinessDetail.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_ms_sheet_detail : BaseBusinessDetail
    {
        public string bom_no { get; set; }
        public string branch_no { get; set; }
        public decimal? large_qty { get; set; }
        public string memo { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? orgi_price { get; set; }
        public DateTime? produce_date { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? tax { get; set; }
        public decimal? valid_price { get; set; }
    }
}
