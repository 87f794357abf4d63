/*
 * Adds to BaseSheetMaster a scheme_name, begin and end dates, creator and modifier data,
 * order_status, pay_way, trans_no, a sheet_amt, and branch and company flags.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_fm_rebate_master : BaseSheetMaster
    {
        /// <summary>
        /// begin_date and end_date are both nullable, and nothing here checks that one precedes the
        /// other.
        /// </summary>
        public DateTime? begin_date { get; set; }
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string com_flag { get; set; }
        public string confirm_man { get; set; }
        public string create_branch { get; set; }
        public DateTime? create_date { get; set; }
        public string create_operid { get; set; }
        public DateTime? end_date { get; set; }
        public int? inout_flag { get; set; }
        public string is_internal { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// modified_date and modified_id are kept apart from create_date and create_operid, so a
        /// row holds both.
        /// </summary>
        public DateTime? modified_date { get; set; }
        public string modified_id { get; set; }
        public string order_status { get; set; }
        public string pay_way { get; set; }
        public string scheme_name { get; set; }
        public decimal? sheet_amt { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
