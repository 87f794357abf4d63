/*
 * Plain data holder for a marketing group's master row: its names, type, description, last
 * modifier and date, and an optional vip_count.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipMarketingGroupDTO
    {
        public string brief_desc { get; set; }
        public string english_name { get; set; }
        /// <summary>
        /// flow_id is a non-nullable decimal, so it reads 0 when it is never set.
        /// </summary>
        public decimal flow_id { get; set; }
        public string group_name { get; set; }
        public string group_type { get; set; }
        public DateTime? modify_date { get; set; }
        public string modify_id { get; set; }
        public int? vip_count { get; set; }
    }
}
