/*
 * Holds a PlanType per plan_no and code_no, which form a two-part key, so each code appears once
 * per plan.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_birthday_plan_detail
    {
        [Key, Column(Order = 0)]
        public string plan_no { get; set; }
        [Key, Column(Order = 1)]
        public string code_no { get; set; }
        public PlanType plan_type { get; set; }
    }
}
