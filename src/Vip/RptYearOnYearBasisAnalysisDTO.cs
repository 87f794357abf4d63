using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>A branch's sales and gross profit this year and in the same period of last year, with the year-on-year rates.</summary>
    public class RptYearOnYearBasisAnalysisDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? thisyear_salesum { get; set; }
        public decimal? lastyear_salesum { get; set; }
        public decimal? salesum_basis { get; set; }
        public decimal? thisyear_profit { get; set; }
        public decimal? lastyear_profit { get; set; }
        public decimal? profit_basis { get; set; }
        public decimal? thisyear_profitrate { get; set; }
        public decimal? lastyear_profitrate { get; set; }
        public decimal? profitrate_basis { get; set; }
    }
}
