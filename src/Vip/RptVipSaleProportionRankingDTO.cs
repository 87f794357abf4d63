/*
 * Holds one ranking row: card identity and name, the card's net sales, the period's total sales,
 * and its single and cumulative sales shares.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleProportionRankingDTO : BaseReportDTO
    {

        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? vip_salemoney { get; set; }
        public decimal? vip_percent { get; set; }
        public decimal? tot_vip_percent { get; set; }
    }
}
