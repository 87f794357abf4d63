/*
 * Maps one row per giftcert_no, recording card, flow number, face and gift amounts, operator and
 * date.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_certificate_detail
    {
        [Key]
        public string giftcert_no { get; set; }
        public string branchno { get; set; }
        public string card_id { get; set; }
        /// <summary>
        /// count is a non-nullable int, so an unset value reads as 0 rather than null, unlike the
        /// nullable quantity below.
        /// </summary>
        public int count { get; set; }
        public decimal? faceamt { get; set; }
        public string flow_no { get; set; }
        public decimal? gift_money { get; set; }
        public string memo { get; set; }
        public string oper_id { get; set; }
        public DateTime? operdate { get; set; }
        public decimal? quantity { get; set; }
    }
}
