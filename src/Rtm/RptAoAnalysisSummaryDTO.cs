/*
 * Data holder for one row of a fee daily-summary report: a branch, a fee code with its name, and a
 * nullable amount.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 费用日结汇总表DTO
    /// </summary>
    public class RptAoAnalysisSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string fee_code { get; set; }
        public string fee_name { get; set; }
        public decimal? sheet_amount_out { get; set; }
    }
}
