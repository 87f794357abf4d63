/*
 * One row per branch_no, the key; the other columns are strings, flags such as isBranchPay,
 * IsClose and isSupVisible included, so their values are text rather than true or false.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_branch_info
    {
        [Key]
        public string branch_no { get; set; }
        /// <summary>
        /// t_bd_branch_info_dx and t_bd_branch_info_his are keyed by branch_no too and carry a few
        /// of these same columns.
        /// </summary>
        public string apply_branch_no { get; set; }
        public string area_no { get; set; }
        public string branch_clsno { get; set; }
        public string branch_header { get; set; }
        public string branch_man { get; set; }
        public string branch_name { get; set; }
        public string branch_tel { get; set; }
        public string address { get; set; }
        public string branch_typ { get; set; }
        public string isBranchPay { get; set; }
        public string IsClose { get; set; }
        public string isSupVisible { get; set; }
        public string trade_type { get; set; }
    }
}
