using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EVMETOR.ESHOP5.Entity.Interface;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// A rebate plan (返利方案). Plans are kept under their plan number (rebate_no), which the plan service reads and
    /// writes; sheet_no is an ordinary column.
    /// </summary>
    public class t_rm_rebate_master : ISheetMaster
    {
        [Key]
        public string rebate_no { get; set; }
        public string sheet_no { get; set; }
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public byte[] time_stamp { get; set; }
        public string approve_flag { get; set; }
        public string oper_id { get; set; }
        public DateTime? oper_date { get; set; }
        public int? print_num { get; set; }
        public DateTime? begin_date { get; set; }
        public string branch_no { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public DateTime? end_date { get; set; }
        public string rebate_memo { get; set; }
        public string rebate_name { get; set; }
        public string rebate_type { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
    }
}
