/*
 * Row shape for the baby-age purchase report: property names match the query's column aliases,
 * with section figures as nullable decimals and the member count as an int.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPurchaseFrequencyFBabyAgeDTO : BaseReportDTO
    {
        public string section_name { get; set; }

        public int num_card_id { get; set; }

        public decimal? sale_amt { get; set; }

        public decimal? sale_per { get; set; }

        public decimal? num_freq { get; set; }

        public decimal? avg_price { get; set; }

        public decimal? avg_buynum { get; set; }
    }
}
