/*
 * Holds one row per Trans_no, its key, with Trans_name, Pay_way, Df_Price, ret_amount_flag, memo
 * and spare num1 and other1 fields.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_is_payment_detail
    {
        /// <summary>
        /// The mixed-case names Trans_no, Df_Price, Pay_way and Trans_name map by convention to
        /// columns of exactly that spelling.
        /// </summary>
        [Key]
        public string Trans_no { get; set; }
        public decimal? Df_Price { get; set; }
        public string memo { get; set; }
        public decimal? num1 { get; set; }
        public string other1 { get; set; }
        public string Pay_way { get; set; }
        public string ret_amount_flag { get; set; }
        public string Trans_name { get; set; }
    }
}
