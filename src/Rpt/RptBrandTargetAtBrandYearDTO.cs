/*
 * Auto-property row shape of the yearly brand target report. yearamt is the year's summed sales,
 * and yearper is the completion text.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBrandTargetAtBrandYearDTO : BaseReportDTO
    {
        public string year_month { get; set; }
        public string code_id { get; set; }
        public string codeName { get; set; }
        public decimal? targetamt { get; set; }
        public decimal? yearamt { get; set; }
        public string yearper { get; set; }
    }
}
