/*
 * Adds pay-in line columns to BaseSheetDetail, declaring no key of its own. amount is a
 * non-nullable int that defaults to 0.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_payin_detail : BaseSheetDetail
    {
        public int amount { get; set; }
        public string casher_id { get; set; }
        public string memo { get; set; }
        public decimal? par_value { get; set; }
        public string pay_way { get; set; }
        public decimal? rate { get; set; }
        public decimal? row_id { get; set; }
    }
}
