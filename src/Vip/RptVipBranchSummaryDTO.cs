/*
 * A report row holding a branch number and branch name.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipBranchSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
}
