/*
 * Maps plan lines under a three-part key of plan_no, row_id and rule_para. rule_val and stop_flag
 * are plain strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_plan_detail
    {
        [Key, Column(Order = 0)]
        public string plan_no { get; set; }
        [Key, Column(Order = 1)]
        public decimal row_id { get; set; }
        [Key, Column(Order = 2)]
        public string rule_para { get; set; }
        public string rule_val { get; set; }
        public string stop_flag { get; set; }
    }
}
