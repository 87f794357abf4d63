/*
 * Adds per-row money fields to BaseSheetDetail: sheet_amt, sheet_amt_native, other_amt, discount,
 * num1 and num2, plus branch, coin, voucher and text fields.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_fm_recpay_detail : BaseSheetDetail
    {
        public string branch_no { get; set; }
        public string chr_selected { get; set; }
        public string coin_no { get; set; }
        public decimal? discount { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public decimal? other_amt { get; set; }
        public decimal? row_id { get; set; }
        public decimal? sheet_amt { get; set; }
        /// <summary>
        /// sheet_amt_native sits beside sheet_amt and coin_no; nothing here converts one into the
        /// other.
        /// </summary>
        public decimal? sheet_amt_native { get; set; }
        public string voucher_no { get; set; }
    }
}
