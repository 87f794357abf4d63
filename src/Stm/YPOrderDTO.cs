/*
 * A flat list row of a pre-count sheet with head columns only: no lines, and no operator or
 * counter names resolved. An unset oper_date stays null.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// A pre-count sheet in the list of sheets (t_im_checkrecord_master).
    /// </summary>
    public class YPOrderDTO
    {
        public string sheet_no { get; set; }

        public string branch_no { get; set; }

        public string approve_flag { get; set; }

        public string oper_id { get; set; }

        public DateTime? oper_date { get; set; }

        public string memo { get; set; }

        public string check_id { get; set; }

        public string shelf_no { get; set; }

        public string order_status { get; set; }

        public string is_quote { get; set; }
    }
}
