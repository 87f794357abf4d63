/*
 * Describes a price rule header with branch_no, branch_clsno and branch_flag. It has a start_date
 * and end_date range, oper_man, confirm_man with confirm_date, order_status, sheet_amt, trans_no
 * and work_date.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_pc_price_auto_master : BaseSheetMaster
    {
        public string branch_clsno { get; set; }
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public DateTime? end_date { get; set; }
        public string memo { get; set; }
        public string oper_man { get; set; }
        public string order_status { get; set; }
        public decimal? sheet_amt { get; set; }
        public DateTime? start_date { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
