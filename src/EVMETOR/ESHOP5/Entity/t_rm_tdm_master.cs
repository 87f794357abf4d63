/*
 * Maps one row per set_no with a supcust_no, branch_no and is_calc string.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_tdm_master
    {
        [Key]
        public string set_no { get; set; }
        public string supcust_no { get; set; }
        public string branch_no { get; set; }
        public string is_calc { get; set; }
    }
}
