/*
 * Extends BaseSheetMaster with a pay-in sheet's branch, operator, date and amount columns,
 * declaring no key of its own.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_payin_master : BaseSheetMaster
    {
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        /// <summary>
        /// ccard, cheque, fcard, gcert, oncd and opay are separate nullable decimal columns.
        /// Nothing in this class relates them to sheet_amt.
        /// </summary>
        public decimal? ccard { get; set; }
        public decimal? cheque { get; set; }
        public string com_flag { get; set; }
        public string confirm_man { get; set; }
        public string create_branch { get; set; }
        public DateTime? create_date { get; set; }
        public string create_operid { get; set; }
        public decimal? fcard { get; set; }
        public decimal? gcert { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// num1 and num2 are nullable decimals whose use is not fixed by this class.
        /// </summary>
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public decimal? oncd { get; set; }
        public decimal? opay { get; set; }
        public DateTime? payin_date { get; set; }
        public DateTime? selldate { get; set; }
        public decimal? sheet_amt { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
