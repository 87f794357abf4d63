/*
 * Maps one row per card_id and plan_no pair, holding four nullable quantity columns and an
 * operation date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_fq
    {
        [Key, Column(Order = 0)]
        public string card_id { get; set; }
        [Key, Column(Order = 1)]
        public string plan_no { get; set; }
        public decimal? acc_qty { get; set; }
        public decimal? dec_qty { get; set; }
        public decimal? gaway_qty { get; set; }
        public decimal? gift_qty { get; set; }
        public DateTime? oper_date { get; set; }
    }
}
