/*
 * Adds a plan name, start, end and stop dates, and stop_flag to BaseBusinessMaster, declaring no
 * key of its own.
 */
using System;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_plusmaster : BaseBusinessMaster
    {
        public DateTime? end_date { get; set; }
        public string plan_name { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? stop_date { get; set; }
        public string stop_flag { get; set; }
    }
}
