/*
 * Maps one salesperson row per sale_id with a branch, a name and a status string.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_saleman
    {
        [Key]
        public string sale_id { get; set; }
        public string branch_no { get; set; }
        public string sale_name { get; set; }
        public string sale_status { get; set; }
    }
}
