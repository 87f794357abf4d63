/*
 * Describes an ms sheet header naming comb_item_no with com_item_qty and price, plus
 * bom_branch_no, d_branch_no, db_no, supcust_no, order_man, order_status, pay_date and trans_flag.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_ms_sheet_master : BaseBusinessMaster
    {
        public string bom_branch_no { get; set; }
        public decimal? com_item_qty { get; set; }
        public string comb_item_no { get; set; }
        public string d_branch_no { get; set; }
        public string db_no { get; set; }
        public string order_man { get; set; }
        public string order_status { get; set; }
        public DateTime? pay_date { get; set; }
        public decimal? price { get; set; }
        public string supcust_no { get; set; }
        public string trans_flag { get; set; }
    }
}
