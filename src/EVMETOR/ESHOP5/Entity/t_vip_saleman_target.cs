/*
 * Row keyed by the identity flow_id, so several rows may share sale_id, branch_no or project_no.
 * Names are stored beside their codes (branch_name, sale_name, project_name), plan_time and
 * time_type are strings, and total_money and total_profit are nullable decimals.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_saleman_target
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public string memo { get; set; }
        public DateTime? modify_date { get; set; }
        public string modify_id { get; set; }
        public string plan_time { get; set; }
        public string plan_type { get; set; }
        public string project_name { get; set; }
        public string project_no { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string time_type { get; set; }
        public decimal? total_money { get; set; }
        public decimal? total_profit { get; set; }
    }
}
