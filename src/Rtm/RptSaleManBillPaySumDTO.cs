/*
 * Holds one row of a salesperson report keyed by sale_man and pay_name; its money fields are
 * nullable decimals, so an absent amount stays null rather than zero.
 */
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManBillPaySumDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        public decimal? all_money { get; set; }
        public decimal? money_percent { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? ret_money { get; set; }
        public string pay_name { get; set; }
    }
}
