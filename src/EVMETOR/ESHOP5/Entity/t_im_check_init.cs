/*
 * Describes the header of a stock-take, adding branch, check_cls, oper_range, confirm_man,
 * sheet_amt, trans_no and work_date to BaseSheetMaster. The t_im_check_bak rows sharing its
 * sheet_no hold the stock it is compared against.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_check_init : BaseSheetMaster
    {
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string check_cls { get; set; }
        public string confirm_man { get; set; }
        public string memo { get; set; }
        public string oper_range { get; set; }
        public decimal? sheet_amt { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
