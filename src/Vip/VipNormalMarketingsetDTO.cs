/*
 * Plain data holder for one settings record. It has three parallel groups, prefixed Birth_, New_
 * and Recom_, and each group has the same shape: an account count, an amount, check flags, a check
 * amount and a list of certificate rows. It also holds the card_type, the operator id and the
 * date.
 */
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipNormalMarketingsetDTO
    {
        public decimal? Birth_acc_num { get; set; }
        public decimal? Birth_amt { get; set; }
        public string Birth_chk_acc { get; set; }
        public decimal? Birth_chk_amt { get; set; }
        public string Birth_chk_giftcert { get; set; }
        /// <summary>
        /// All three groups reuse VipNormalCertDTO for their rows. None of the lists is set here,
        /// so each may be null.
        /// </summary>
        public List<VipNormalCertDTO> Birth_gift_type { get; set; }
        public string Birth_send_day { get; set; }
        public string card_type { get; set; }
        public decimal? New_acc_num { get; set; }
        public decimal? New_amt { get; set; }
        public string New_chk_acc { get; set; }
        public decimal? New_chk_amt { get; set; }
        public string New_chk_giftcert { get; set; }
        public List<VipNormalCertDTO> New_gift_type { get; set; }
        public DateTime? Oper_date { get; set; }
        public string Oper_id { get; set; }
        public decimal? Recom_acc_num { get; set; }
        public decimal? Recom_amt { get; set; }
        public string Recom_chk_acc { get; set; }
        public decimal? Recom_chk_amt { get; set; }
        public string Recom_chk_giftcert { get; set; }
        public List<VipNormalCertDTO> Recom_gift_type { get; set; }
    }
}
