/*
 * Adds item_no, type_no, row_id and a nullable rebate_rate to BaseSheetDetail.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_fm_rebate_detail : BaseSheetDetail
    {
        public string item_no { get; set; }
        public decimal? rebate_rate { get; set; }
        public decimal? row_id { get; set; }
        public string type_no { get; set; }
    }
}
