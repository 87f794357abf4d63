/*
 * Adds charge_no, fee_amount, memo and row_id to BaseSheetDetail. The numbers are nullable.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_vf_sheet_detail : BaseSheetDetail
    {
        public string charge_no { get; set; }
        public decimal? fee_amount { get; set; }
        public string memo { get; set; }
        public decimal? row_id { get; set; }
    }
}
