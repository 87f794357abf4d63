/*
 * A report row per plan and member card, with the plan's name, the member's name and three
 * nullable cert counts.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipBSPlanWithPlanStatisticsDTO : BaseReportDTO
    {
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        /// <summary>
        /// Nothing here ties usable to sent minus used; each count holds whatever value it was
        /// given.
        /// </summary>
        public int? sent_cert_count { get; set; }
        public int? used_cert_count { get; set; }
        public int? usable_cert_count { get; set; }
    }
}
