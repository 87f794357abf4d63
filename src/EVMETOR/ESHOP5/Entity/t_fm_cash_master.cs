/*
 * Adds to BaseSheetMaster the account, branch, coin, pay_way and trans_no fields, a sheet_amount,
 * confirm and order people, and pay and work dates.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_fm_cash_master : BaseSheetMaster
    {
        public string account_no { get; set; }
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string coin_no { get; set; }
        public string com_flag { get; set; }
        public string confirm_man { get; set; }
        /// <summary>
        /// inout_flag is a nullable int, so null is distinct from every flag value.
        /// </summary>
        public int? inout_flag { get; set; }
        public string memo { get; set; }
        public string order_man { get; set; }
        public DateTime? pay_date { get; set; }
        public string pay_way { get; set; }
        public decimal? sheet_amount { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
