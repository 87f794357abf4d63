/*
 * Adds fee_code, fee_amount, memo and a nullable decimal row_id to BaseSheetDetail.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_fm_cash_detail : BaseSheetDetail
    {
        public decimal? fee_amount { get; set; }
        public string fee_code { get; set; }
        public string memo { get; set; }
        public decimal? row_id { get; set; }
    }
}
