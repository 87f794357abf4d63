/*
 * Keeps one settings row per pay_way key: four text flags, a memo, a name and an optional rate.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_payment_info
    {
        [Key]
        public string pay_way { get; set; }
        public string acc_flag { get; set; }
        public string jf_flag { get; set; }
        public string jk_flag { get; set; }
        public string pay_flag { get; set; }
        public string pay_memo { get; set; }
        public string pay_name { get; set; }
        /// <summary>
        /// Null means no rate is stored, which is distinct from a rate of zero.
        /// </summary>
        public decimal? rate { get; set; }
    }
}
