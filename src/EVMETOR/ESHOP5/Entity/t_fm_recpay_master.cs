/*
 * Adds to BaseSheetMaster a header for a supcust_no with pay_way, trans_no, sheet_amt, settle and
 * work dates, creator and confirm data, flag_post, is_bysheet, is_internal and three other text
 * fields.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_fm_recpay_master : BaseSheetMaster
    {
        public string branch_flag { get; set; }
        public string com_flag { get; set; }
        public string confirm_man { get; set; }
        public DateTime? create_date { get; set; }
        public string create_operid { get; set; }
        /// <summary>
        /// flag_post, is_bysheet and is_internal are strings rather than bools, so any text value
        /// can be stored in them.
        /// </summary>
        public string flag_post { get; set; }
        public string is_bysheet { get; set; }
        public string is_internal { get; set; }
        public string memo { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public string pay_way { get; set; }
        public DateTime? settle_date { get; set; }
        public decimal? sheet_amt { get; set; }
        public string supcust_no { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
