/*
 * Maps payment lines keyed by flow_no and flow_id together, so one flow_no can hold many lines.
 * For example, flow_id 1 and 2 would hold two payments under one flow.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_payflow
    {
        [Key, Column(Order = 0)]
        public string flow_no { get; set; }
        /// <summary>
        /// flow_id is a non-nullable decimal key part and is not database-generated. The caller
        /// must set a distinct value per flow_no before insert.
        /// </summary>
        [Key, Column(Order = 1)]
        public decimal flow_id { get; set; }
        public string branch_no { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string coin_no { get; set; }
        /// <summary>
        /// coin_rate, pay_amount and sale_amount are nullable decimals, so treat null separately
        /// from zero when summing.
        /// </summary>
        public decimal? coin_rate { get; set; }
        public string com_flag { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public decimal? pay_amount { get; set; }
        public string pay_card { get; set; }
        public string pay_flag { get; set; }
        public string pay_way { get; set; }
        public decimal? sale_amount { get; set; }
        public string sale_man { get; set; }
        public string sell_way { get; set; }
        public string shift_no { get; set; }
        public string voucher_no { get; set; }
    }
}
