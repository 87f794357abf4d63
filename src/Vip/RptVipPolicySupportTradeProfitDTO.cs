/*
 * Row shape of the per-card-type profit report; QueryProfit fills it from the profit query's
 * columns by name.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPolicySupportTradeProfitDTO : BaseReportDTO
    {
        public string card_type { get; set; }
        public int count { get; set; }
        public decimal? total_amt { get; set; }
        public decimal? prof_amt { get; set; }
        public int num { get; set; }
    }
}
