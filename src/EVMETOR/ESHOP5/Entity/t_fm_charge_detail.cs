/*
 * Adds charge_no, remark, row_id and a nullable sub_amt to BaseSheetDetail.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_fm_charge_detail : BaseSheetDetail
    {
        public string charge_no { get; set; }
        public string remark { get; set; }
        public decimal? row_id { get; set; }
        public decimal? sub_amt { get; set; }
    }
}
