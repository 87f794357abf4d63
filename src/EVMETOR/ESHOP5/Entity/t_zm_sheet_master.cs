/*
 * Sheet header deriving from BaseBusinessMaster that adds order and branch codes, the modified_id
 * and modified_date pair, valid_date, and the strings sp_flag and order_status.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_zm_sheet_master : BaseBusinessMaster
    {
        public string db_no { get; set; }
        public DateTime? modified_date { get; set; }
        public string modified_id { get; set; }
        public string order_man { get; set; }
        public string order_status { get; set; }
        public string out_branch_no { get; set; }
        public string sp_flag { get; set; }
        public string supcust_no { get; set; }
        public DateTime? valid_date { get; set; }
        public string voucher_no { get; set; }
    }
}
