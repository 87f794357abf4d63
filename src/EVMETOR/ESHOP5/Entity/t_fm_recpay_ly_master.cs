/*
 * Adds to BaseSheetMaster a summary for a sup_no between start_date and end_date: sum_amount, get,
 * sheet and sub amounts, the tax split into tax, notax and withtax, audit status, creator data and
 * flags.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_fm_recpay_ly_master : BaseSheetMaster
    {
        public string audit_status { get; set; }
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string com_flag { get; set; }
        public string confirm_man { get; set; }
        public DateTime? create_date { get; set; }
        public string create_operid { get; set; }
        public DateTime? end_date { get; set; }
        public decimal? get_amt { get; set; }
        /// <summary>
        /// get_amt_sub1 to get_amt_sub3 are non-nullable ints that default to 0, as in
        /// t_fm_recpay_gx_master.
        /// </summary>
        public int get_amt_sub1 { get; set; }
        public int get_amt_sub2 { get; set; }
        public int get_amt_sub3 { get; set; }
        public string memo { get; set; }
        public decimal? notax_amt { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public string other2 { get; set; }
        public decimal? sheet_amt { get; set; }
        public DateTime? start_date { get; set; }
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// sum_amount is a nullable decimal like the other amounts, so a summary can exist with no
        /// total set.
        /// </summary>
        public decimal? sum_amount { get; set; }
        public string sup_no { get; set; }
        public decimal? tax_amt { get; set; }
        public string trans_no { get; set; }
        public decimal? withtax_amt { get; set; }
        public DateTime? work_date { get; set; }
    }
}
