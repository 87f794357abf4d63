/*
 * Describes a check-record header adding branch, shelf_no, check_id, is_quote, order_status, num2
 * and trans_no to BaseSheetMaster. check_id is a plain string, not a declared foreign key.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_checkrecord_master : BaseSheetMaster
    {
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string check_id { get; set; }
        public string is_quote { get; set; }
        public string memo { get; set; }
        public decimal? num2 { get; set; }
        public string order_status { get; set; }
        public string shelf_no { get; set; }
        public string trans_no { get; set; }
    }
}
