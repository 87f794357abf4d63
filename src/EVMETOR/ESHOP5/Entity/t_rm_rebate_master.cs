using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_rebate_master : BaseSheetMaster
    {
        public DateTime? begin_date { get; set; }
        public string branch_no { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public DateTime? end_date { get; set; }
        public string rebate_memo { get; set; }
        public string rebate_name { get; set; }
        public string rebate_no { get; set; }
        public string rebate_type { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
    }
}
