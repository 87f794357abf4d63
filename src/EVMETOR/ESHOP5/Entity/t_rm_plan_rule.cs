/*
 * Maps one rule per rule_no with a range_flag and a text description.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_plan_rule
    {
        [Key]
        public string rule_no { get; set; }
        public string range_flag { get; set; }
        public string rule_describe { get; set; }
    }
}
