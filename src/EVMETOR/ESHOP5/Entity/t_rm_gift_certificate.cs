/*
 * Maps one row per giftcert_no with its validity dates, amount, status, and issuing and paying
 * details. cert_code has the same name as the key of t_rm_giftcert_baseinfo.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_gift_certificate
    {
        [Key]
        public string giftcert_no { get; set; }
        /// <summary>
        /// begin_date and end_date are nullable, so a row may have no date bounds at all. Date
        /// checks must treat null explicitly.
        /// </summary>
        public DateTime? begin_date { get; set; }
        public string card_id { get; set; }
        public string cert_code { get; set; }
        public string controlflag { get; set; }
        public DateTime? end_date { get; set; }
        public decimal? gift_money { get; set; }
        public string gift_type { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string pay_branch { get; set; }
        public DateTime? pay_date { get; set; }
        public string pay_oper { get; set; }
        public string plan_no { get; set; }
        /// <summary>
        /// quantity is an int? here while t_rm_certificate_detail holds it as decimal?, so copying
        /// between them needs a conversion.
        /// </summary>
        public int? quantity { get; set; }
        public string send_branch { get; set; }
        public string status { get; set; }
    }
}
