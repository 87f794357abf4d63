/*
 * One combine/split sheet as a row of the sheet list: plain settable fields with no base class and
 * no logic, nullable where a date or number may be absent.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// A combine/split sheet in the list of sheets (t_im_comb_split_master).
    /// </summary>
    public class CSOrderDTO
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
        /// db_no, item_no, qty and price repeat the whole-item fields of the head in CSMasterDTO.
        /// </summary>
        public string db_no { get; set; }

        public string item_no { get; set; }

        public decimal? qty { get; set; }

        public decimal? price { get; set; }
    }
}
