/*
 * Extends BaseSheetMaster with plan, confirmation and work-date fields. sheet_qty and work_date
 * are nullable.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vipmmzs_master : BaseSheetMaster
    {
        public string branch_flag { get; set; }
        public string confirm_man { get; set; }
        public string memo { get; set; }
        public string plan_no { get; set; }
        public decimal? sheet_qty { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
