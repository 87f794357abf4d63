/*
 * Adds to BaseSheetDetail an item line with batch_no, in and out prices, several quantities,
 * out_amt, tax, paid_flag, two trans_no values, a voucher and three dates.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_fm_recpay_dz_detail : BaseSheetDetail
    {
        public DateTime? acc_date { get; set; }
        public decimal? al_qty { get; set; }
        public string batch_no { get; set; }
        public string branch_no { get; set; }
        public decimal? cur_qty { get; set; }
        /// <summary>
        /// al_qty, cur_qty, dx_qty and out_qty are independent nullable columns; nothing here keeps
        /// them consistent with each other.
        /// </summary>
        public decimal? dx_qty { get; set; }
        public decimal? flow_no { get; set; }
        public DateTime? in_oper_date { get; set; }
        /// <summary>
        /// in_price and in_trans_no pair with in_oper_date, alongside the out_ values, trans_no and
        /// oper_date.
        /// </summary>
        public decimal? in_price { get; set; }
        public string in_trans_no { get; set; }
        public string item_no { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? out_amt { get; set; }
        public decimal? out_price { get; set; }
        public decimal? out_qty { get; set; }
        public string paid_flag { get; set; }
        public decimal? row_id { get; set; }
        public decimal? tax { get; set; }
        public string trans_no { get; set; }
        public string voucher_no { get; set; }
    }
}
