/*
 * A summary row by branch and date. ope_date is a string here, not a DateTime, next to the amounts
 * consum_amt and real_amt.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveComsumRechargeSummaryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string ope_date { get; set; }
        public decimal? consum_amt { get; set; }
        public decimal? real_amt { get; set; }
    }
}
