/*
 * Maps one row per flow_no with a nullable fa_date and Fa_status text.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_fa_plan_result
    {
        [Key]
        public string flow_no { get; set; }
        public DateTime? fa_date { get; set; }
        public string Fa_status { get; set; }
    }
}
