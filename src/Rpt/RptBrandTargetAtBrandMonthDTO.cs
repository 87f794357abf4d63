/*
 * Auto-property row shape of the monthly brand target report. Property names match the query's
 * aliases, and monthper is text.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBrandTargetAtBrandMonthDTO : BaseReportDTO
    {
        public string year_month { get; set; }
        public string code_id { get; set; }
        public string codeName { get; set; }
        public decimal? targetamt { get; set; }
        public decimal? monthamt { get; set; }
        public string monthper { get; set; }
    }
}
