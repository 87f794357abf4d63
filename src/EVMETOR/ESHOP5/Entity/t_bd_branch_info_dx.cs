/*
 * Keyed by branch_no like t_bd_branch_info, with three of that class's columns: apply_branch_no,
 * branch_header and trade_type.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_branch_info_dx
    {
        [Key]
        public string branch_no { get; set; }
        public string apply_branch_no { get; set; }
        public string branch_header { get; set; }
        public string trade_type { get; set; }
    }
}
