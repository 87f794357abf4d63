/*
 * Adds card, memo, quantity and row number fields to BaseSheetDetail.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vipmmzs_detail : BaseSheetDetail
    {
        public string card_id { get; set; }
        public string memo { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? row_id { get; set; }
    }
}
