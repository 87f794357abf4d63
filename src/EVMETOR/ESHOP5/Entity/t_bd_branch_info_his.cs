/*
 * Keyed by branch_no, with branch_name only, both named as in t_bd_branch_info.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_branch_info_his
    {
        [Key]
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
}
