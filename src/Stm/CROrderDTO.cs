/*
 * Carries one stock-count sheet's header fields for the sheet list, as plain values with no logic.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// A stock-count sheet in the list of sheets (t_im_check_master).
    /// </summary>
    public class CROrderDTO
    {
        public string sheet_no { get; set; }

        public string branch_no { get; set; }

        public string approve_flag { get; set; }

        public string oper_id { get; set; }

        public DateTime? oper_date { get; set; }

        public DateTime? work_date { get; set; }

        public string confirm_man { get; set; }

        public decimal? sheet_amt { get; set; }

        public string memo { get; set; }

        /// <summary>
        /// check_no names the stock-take batch the sheet counts, and voucher_no the pre-count sheet
        /// its lines came from, as on CRMasterDTO.
        /// </summary>
        public string check_no { get; set; }

        public string voucher_no { get; set; }

        public string oper_range { get; set; }

        public string check_cls { get; set; }
    }
}
