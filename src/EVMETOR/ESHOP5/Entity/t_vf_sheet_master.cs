/*
 * Extends BaseSheetMaster with branch, card, confirmation, payment and amount fields.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vf_sheet_master : BaseSheetMaster
    {
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string card_id { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_id { get; set; }
        public string memo { get; set; }
        public string order_man { get; set; }
        public DateTime? pay_date { get; set; }
        public string pay_way { get; set; }
        /// <summary>
        /// sheet_amt is nullable, so totals that sum it must treat null as absent rather than as
        /// zero.
        /// </summary>
        public decimal? sheet_amt { get; set; }
        public string trans_no { get; set; }
    }
}
