/*
 * Pairs branch_no with sys_var_id. The pair is the whole key, and the row has no other columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_branch_option
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }
        [Key, Column(Order = 1)]
        public string sys_var_id { get; set; }
    }
}
