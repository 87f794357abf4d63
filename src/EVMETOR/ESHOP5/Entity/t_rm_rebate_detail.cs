/*
 * Extends BaseSheetDetail with object and rate columns. rebate_no matches the key name of
 * t_rm_rebate_master.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_rebate_detail : BaseSheetDetail
    {
        public decimal? bigReg_rate { get; set; }
        public decimal? branch_rate { get; set; }
        public string chr_selected { get; set; }
        public string obj_no { get; set; }
        public string obj_type { get; set; }
        public string rebate_no { get; set; }
        public decimal? reg_rate { get; set; }
    }
}
