/*
 * Maps one row per plan_no with a date window, a vip_type, check and send settings in chk_* and
 * send_* pairs, and operator and date fields for creation, confirmation and stop.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_bd_plan_master
    {
        [Key]
        public string plan_no { get; set; }
        public string approve_flag { get; set; }
        public DateTime? begin_date { get; set; }
        public string chk_acc { get; set; }
        /// <summary>
        /// chk_amt and send_amt are nullable decimals, so a missing amount reads as null, not zero.
        /// </summary>
        public decimal? chk_amt { get; set; }
        public string chk_cert { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string plan_memo { get; set; }
        public string plan_name { get; set; }
        public string send_acc { get; set; }
        public decimal? send_amt { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
        public string vip_type { get; set; }
    }
}
