/*
 * Row shape of the yearly store target report. yearamt is the summed actual sales, and yearper is
 * the formatted completion text.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchTargetAtBranchYearDTO : BaseReportDTO
    {
        public string year_month { get; set; }
        public string code_id { get; set; }
        public string codeName { get; set; }
        public decimal? targetamt { get; set; }
        public decimal? yearamt { get; set; }
        public string yearper { get; set; }
    }
}
