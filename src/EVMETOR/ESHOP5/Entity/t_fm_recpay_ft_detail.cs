/*
 * Adds to BaseSheetDetail share, preferential and rate values, card and gift certificate numbers,
 * a voucher_no and p_flowid; all four decimals are non-nullable and default to 0.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_fm_recpay_ft_detail : BaseSheetDetail
    {
        public string card_id { get; set; }
        public string chr_selected { get; set; }
        public string giftcert_no { get; set; }
        /// <summary>
        /// p_flowid is a decimal, the same type as flow_id in t_fm_recpay_flow.
        /// </summary>
        public decimal p_flowid { get; set; }
        public decimal preferential_amt { get; set; }
        public decimal share_amt { get; set; }
        public decimal share_rate { get; set; }
        public string share_type { get; set; }
        public string voucher_no { get; set; }
    }
}
