/*
 * Plan row keyed by plan_no, which code supplies; approve_flag, oper_date and plan_name may all be
 * null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_mk_plan_master
    {
        [Key]
        public string plan_no { get; set; }
        public string approve_flag { get; set; }
        public DateTime? oper_date { get; set; }
        public string plan_name { get; set; }
    }
}
