/*
 * Describes a per-item summary line adding check_qty, stock_qty, balance_qty, process_status and
 * memo to BaseSheetDetail. balance_qty is stored, not computed here.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_check_sum : BaseSheetDetail
    {
        public decimal? check_qty { get; set; }
        public string item_no { get; set; }
        public string memo { get; set; }
        public string process_status { get; set; }
        public decimal? row_id { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? balance_qty { get; set; }
    }
}
