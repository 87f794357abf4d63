/*
 * Extends BaseSheetMaster with card, item, payment and amount columns, declaring no key of its
 * own.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_tend_vip_conver_master : BaseSheetMaster
    {
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string com_flag { get; set; }
        public string comments { get; set; }
        public string confirm_man { get; set; }
        /// <summary>
        /// ori_item_no and ori_qty stand beside sale_price and sheet_amt, and no rule in this class
        /// relates them.
        /// </summary>
        public string ori_item_no { get; set; }
        public decimal? ori_qty { get; set; }
        public string pay_way { get; set; }
        public string sale_man_id { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sheet_amt { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
    }
}
