/*
 * Maps one row per flow_no with card, operator, amount and quantity columns.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_savelist
    {
        [Key]
        public string flow_no { get; set; }
        public string branch_no { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string card_type { get; set; }
        public string com_flag { get; set; }
        public decimal? consum_amt { get; set; }
        /// <summary>
        /// db_flag is a non-nullable int here but a string in t_rm_vip_acclist, so values move
        /// between them only with a conversion.
        /// </summary>
        public int db_flag { get; set; }
        public string memo { get; set; }
        public DateTime? ope_date { get; set; }
        public string oper_des { get; set; }
        public string oper_id { get; set; }
        public string oper_type { get; set; }
        public decimal? pay_num { get; set; }
        /// <summary>
        /// real_amt, remain_amt and send_amt are separate nullable decimals, and no rule here ties
        /// one to another.
        /// </summary>
        public decimal? real_amt { get; set; }
        public decimal? remain_amt { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? send_amt { get; set; }
    }
}
