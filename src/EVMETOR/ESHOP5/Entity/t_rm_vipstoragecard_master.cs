/*
 * Maps one row per plan_no to its name and its approve_flag text.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vipstoragecard_master
    {
        [Key]
        public string plan_no { get; set; }
        public string approve_flag { get; set; }
        public string plan_name { get; set; }
    }
}
