/*
 * Describes a pf sheet header adding audit_status, order_status, branch_list, dm_flag, supcust_no
 * and a start_date to end_date range to BaseBusinessMaster.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_pf_sheet_master : BaseBusinessMaster
    {
        public string audit_status { get; set; }
        public string branch_list { get; set; }
        public string dm_flag { get; set; }
        public DateTime? end_date { get; set; }
        public string order_status { get; set; }
        public DateTime? start_date { get; set; }
        public string supcust_no { get; set; }
    }
}
