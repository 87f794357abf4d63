/*
 * Extends CommunicationMaster with plan, date window, model, confirmation, stop and talk_content
 * fields, and exposes plan_no through the base member primary_key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_gt_plan_master : CommunicationMaster
    {
        [Key]
        public string plan_no { get; set; }
        /// <summary>
        /// NotMapped keeps primary_key out of the table. It is read-only and returns plan_no, so it
        /// changes whenever plan_no does.
        /// </summary>
        [NotMapped]
        public override string primary_key { get { return plan_no; } }
        public string approve_flag { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? finish_date { get; set; }
        public string mk_no { get; set; }
        public string model_no { get; set; }
        /// <summary>
        /// oper_date overrides the base member and stays nullable.
        /// </summary>
        public override DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string plan_name { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
        public string talk_content { get; set; }
    }
}
