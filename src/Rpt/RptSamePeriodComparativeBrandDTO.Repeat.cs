/*
 * Declares a brand report row with only the thirteen nullable decimal comparison columns:
 * quantity, amount and profit for this month, last year and the previous month, plus four growth
 * ratios. The brand code and name are absent.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSamePeriodComparativeBrandDTO:BaseReportDTO
    {
        public decimal? sameMonth_qty { get; set; }
        public decimal? prevMonth_qty { get; set; }
        public decimal? thisMonth_qty { get; set; }
        public decimal? sameMonth_amt { get; set; }
        public decimal? prevMonth_amt { get; set; }
        public decimal? thisMonth_amt { get; set; }
        public decimal? samemonth_rat { get; set; }
        public decimal? thismonth_rat { get; set; }
        public decimal? prevMonth_profitamt { get; set; }
        public decimal? thisMonth_profitamt { get; set; }
        public decimal? sameMonth_profitamt { get; set; }
        public decimal? samemonth_parat { get; set; }
        public decimal? thismonth_parat { get; set; }
    }
}
