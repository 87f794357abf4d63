/*
 * Maps one row per plan_no with a date window, day_type, weeks, discount_value, max_num, vip_type,
 * and creation, confirmation and stop details.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_birthday_plan_master
    {
        [Key]
        public string plan_no { get; set; }
        /// <summary>
        /// approve_flag and plan_type are non-nullable enums, not strings as in the sibling plan
        /// tables, so a new instance starts at each enum's default value.
        /// </summary>
        public ApprovalStatus approve_flag { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public string day_type { get; set; }
        public decimal? discount_value { get; set; }
        public DateTime? end_date { get; set; }
        public decimal? max_num { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string plan_memo { get; set; }
        public string plan_name { get; set; }
        public PlanType plan_type { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
        public string vip_type { get; set; }
        public string weeks { get; set; }
    }
}
