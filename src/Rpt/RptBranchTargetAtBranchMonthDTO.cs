/*
 * Row shape of the monthly store target report. Property names match the query's column aliases,
 * and monthper holds the formatted percentage text.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchTargetAtBranchMonthDTO : BaseReportDTO
    {
        public string year_month { get; set; }
        public string code_id { get; set; }
        public string codeName { get; set; }
        public decimal? targetamt { get; set; }
        public decimal? monthamt { get; set; }
        public string monthper { get; set; }
    }
}
