/*
 * Maps one row per flow_no recording a card's sent amount and count, send date and flag, voucher
 * and operator.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_rebate
    {
        [Key]
        public string flow_no { get; set; }
        public string card_id { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string oper_type { get; set; }
        public decimal? send_amt { get; set; }
        /// <summary>
        /// send_cnt is a nullable int, so a row may hold no count at all.
        /// </summary>
        public int? send_cnt { get; set; }
        public DateTime? send_date { get; set; }
        public string send_flag { get; set; }
        public string voucher_no { get; set; }
    }
}
