/*
 * Carries one report row for a branch and a flag, with a current figure, a contrast figure and a
 * ratio, all as decimals.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipDevelopmentTransformationDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string flag { get; set; }
        public decimal current_num { get; set; }
        public decimal contrast_num { get; set; }
        public decimal ratio { get; set; }
    }
}
