/*
 * Records one flow row under a flow_id the database assigns on insert: supcust_no, branch, coin
 * and pay fields, sheet, should, already, other and tax amounts, and settle and check flags.
 * pay_type is the only non-nullable value besides the key, so it is saved as 0 when never set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_fm_recpay_flow
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public DateTime? acc_date { get; set; }
        public string acc_type { get; set; }
        public decimal? already_amt { get; set; }
        /// <summary>
        /// already_amt2 is a nullable int while already_amt is a nullable decimal, so only
        /// already_amt can hold fractional amounts.
        /// </summary>
        public int? already_amt2 { get; set; }
        public string branch_no { get; set; }
        public string check_flag { get; set; }
        public string coin_no { get; set; }
        public string com_flag { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? other_amt { get; set; }
        public int pay_type { get; set; }
        public string pay_way { get; set; }
        public string sale_way { get; set; }
        public string settle_flag { get; set; }
        public decimal? sheet_amt { get; set; }
        public decimal? should_amt { get; set; }
        public string supcust_no { get; set; }
        public decimal? tax_amt { get; set; }
        public string trans_no { get; set; }
        public string voucher_no { get; set; }
    }
}
