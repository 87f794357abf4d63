/*
 * Maps one row per time_guid to a plan_no with birth_days and birth_range values.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_bs_plan_time
    {
        [Key]
        public string time_guid { get; set; }
        public int birth_days { get; set; }
        public string birth_range { get; set; }
        public string plan_no { get; set; }
    }
}
