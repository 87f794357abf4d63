/*
 * Row shape holding only num_freq and the two card counts, with no branch or month column.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using EVMETOR.ESHOP5.Application.Core;

    public class RptVipCustomerPriceAnalysisCustomerPriceDTO : BaseReportDTO
    {
        public decimal? num_freq { get; set; }

        public int num_card_g { get; set; }

        public int num_card_d { get; set; }
    }
}
