/*
 * Maps one member card per card_id with its owner details, status flags, balances, consumption
 * totals, points and validity dates.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_info
    {
        [Key]
        public string card_id { get; set; }
        public string branch_no { get; set; }
        public string card_no { get; set; }
        public string card_status { get; set; }
        public string card_type { get; set; }
        public string compute_flag { get; set; }
        /// <summary>
        /// consum_amt and consume_amt are two distinct columns despite their near-identical names.
        /// Code must pick the intended one explicitly.
        /// </summary>
        public decimal? consum_amt { get; set; }
        public int? consum_count { get; set; }
        public decimal? consume_amt { get; set; }
        public decimal? consume_amt_cash { get; set; }
        public decimal? consume_amt_gift { get; set; }
        public decimal? deposit_amt { get; set; }
        /// <summary>
        /// freeze_flag is a non-nullable bool, so a row reads it as false unless it is set.
        /// </summary>
        public bool freeze_flag { get; set; }
        public decimal? freeze_intg { get; set; }
        public string id_card_no { get; set; }
        public string mobile { get; set; }
        public DateTime? modify_date { get; set; }
        public string modify_oper { get; set; }
        public string openid { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? point { get; set; }
        public decimal? present_intg { get; set; }
        /// <summary>
        /// residual_amt is a string, unlike the decimal amount columns around it, so it must be
        /// parsed before any arithmetic.
        /// </summary>
        public string residual_amt { get; set; }
        public string sale_id { get; set; }
        public DateTime? sav_end_date { get; set; }
        public DateTime? sav_start_date { get; set; }
        public decimal? save_amt { get; set; }
        public decimal? use_num { get; set; }
        public string vip_card_no { get; set; }
        public string vip_code { get; set; }
        public DateTime? vip_date { get; set; }
        public DateTime? vip_end_date { get; set; }
        public string vip_name { get; set; }
        public string vip_sex { get; set; }
        public DateTime? vip_start_date { get; set; }
        public string vip_tel { get; set; }
        public decimal? acc_num { get; set; }
        public decimal? dec_num { get; set; }
        /// <summary>
        /// father_card and referrer_id are plain strings with no relation declared. Nothing here
        /// checks that they name existing cards.
        /// </summary>
        public string father_card { get; set; }
        public string referrer_id { get; set; }
    }
}
