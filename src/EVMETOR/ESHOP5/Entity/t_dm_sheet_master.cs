/*
 * Adds to BaseBusinessMaster an audit_status, oper_man, stop_man, vip_type, pf_sheetno and four
 * nullable dates: confirm, start, end and stop.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_dm_sheet_master : BaseBusinessMaster
    {
        public string audit_status { get; set; }
        public DateTime? confirm_date { get; set; }
        public DateTime? end_date { get; set; }
        public string oper_man { get; set; }
        public string pf_sheetno { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_man { get; set; }
        public string vip_type { get; set; }
    }
}
