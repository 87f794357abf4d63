/*
 * One price/cost change sheet as a row of the sheet list: a flat class with no base type and no
 * logic.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// A price/cost change sheet in the list of sheets (t_pc_price_flow_master).
    /// </summary>
    public class PCOrderDTO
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
        /// branch_list is a single string, as in PCMasterDTO, which names its own branch field
        /// branchNo rather than branch_no.
        /// </summary>
        public string branch_list { get; set; }

        public DateTime? valid_date { get; set; }

        public string valid_flag { get; set; }
    }
}
