/*
 * Row of t_vip_normal_marketingset with an identity key flow_id, a card_type, operator columns and
 * three parallel groups of settings prefixed Birth_, New_ and Recom_. Each group has the same
 * acc_num, amt, chk_acc, chk_amt, chk_giftcert, gift_type and send_qty columns, and only the
 * Birth_ group adds send_day.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_normal_marketingset
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        /// <summary>
        /// All amounts and counts are nullable decimals, so an unset one reads as null rather than
        /// 0, and the class gives none of them a default.
        /// </summary>
        public decimal? Birth_acc_num { get; set; }
        public decimal? Birth_amt { get; set; }
        public string Birth_chk_acc { get; set; }
        public decimal? Birth_chk_amt { get; set; }
        public string Birth_chk_giftcert { get; set; }
        public string Birth_gift_type { get; set; }
        public string Birth_send_day { get; set; }
        public decimal? Birth_send_qty { get; set; }
        public string card_type { get; set; }
        public decimal? New_acc_num { get; set; }
        public decimal? New_amt { get; set; }
        public string New_chk_acc { get; set; }
        public decimal? New_chk_amt { get; set; }
        public string New_chk_giftcert { get; set; }
        public string New_gift_type { get; set; }
        public decimal? New_send_qty { get; set; }
        public DateTime? Oper_date { get; set; }
        public string Oper_id { get; set; }
        public decimal? Recom_acc_num { get; set; }
        public decimal? Recom_amt { get; set; }
        public string Recom_chk_acc { get; set; }
        public decimal? Recom_chk_amt { get; set; }
        public string Recom_chk_giftcert { get; set; }
        public string Recom_gift_type { get; set; }
        public decimal? Recom_send_qty { get; set; }
    }
}
