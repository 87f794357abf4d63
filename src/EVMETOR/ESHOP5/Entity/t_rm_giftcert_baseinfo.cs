/*
 * Maps one row per cert_code, holding the certificate's amount, type, validity window and sending
 * limits.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_giftcert_baseinfo
    {
        [Key]
        public string cert_code { get; set; }
        public DateTime? begin_date { get; set; }
        public decimal? cert_amt { get; set; }
        public string cert_type { get; set; }
        public DateTime? end_date { get; set; }
        public string limit_sendbranch { get; set; }
        /// <summary>
        /// limitget_all is a nullable int, so a missing value is null rather than 0.
        /// </summary>
        public int? limitget_all { get; set; }
        public string memo { get; set; }
        public string send_status { get; set; }
        public string validity_type { get; set; }
    }
}
