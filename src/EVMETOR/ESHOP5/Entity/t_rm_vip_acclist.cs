/*
 * Maps card rows keyed by a database-generated decimal flow_id, with amount, card, operator and
 * type columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_acclist
    {
        /// <summary>
        /// The database assigns flow_id on insert, so callers should not set it.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public decimal? acc_num { get; set; }
        public string branch_no { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string card_type { get; set; }
        public string db_flag { get; set; }
        public string memo { get; set; }
        public DateTime? ope_date { get; set; }
        public string oper_des { get; set; }
        public string oper_id { get; set; }
        public string oper_type { get; set; }
        /// <summary>
        /// remain_acc is a string while acc_num is a nullable decimal, so comparing them needs
        /// parsing.
        /// </summary>
        public string remain_acc { get; set; }
    }
}
