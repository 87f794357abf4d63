/*
 * Describes a jh sheet header with branch_no, allocate_way, order_man, confirm_man, db_no,
 * sheet_num, work_date and voucher_list, the last being one string column.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_jh_sheet_master : BaseSheetMaster
    {
        public string allocate_way { get; set; }
        public string branch_no { get; set; }
        public string confirm_man { get; set; }
        public string db_no { get; set; }
        public string memo { get; set; }
        public string order_man { get; set; }
        public decimal? sheet_num { get; set; }
        public string trans_no { get; set; }
        public string voucher_list { get; set; }
        public DateTime? work_date { get; set; }
    }
}
