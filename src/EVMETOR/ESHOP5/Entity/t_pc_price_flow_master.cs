/*
 * Describes a price change header adding branch_list, price_list, import_flag, valid_flag and
 * valid_date to BaseBusinessMaster.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_pc_price_flow_master : BaseBusinessMaster
    {
        public string branch_list { get; set; }
        public string import_flag { get; set; }
        public string price_list { get; set; }
        public DateTime? valid_date { get; set; }
        public string valid_flag { get; set; }
    }
}
