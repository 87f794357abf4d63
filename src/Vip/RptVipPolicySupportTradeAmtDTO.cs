/*
 * Holds one item row of the report's trade-amount view: item number, name, size and unit as
 * strings, with sales money and quantity as nullable decimals.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// IDC202006021613会员政策支持报表-(交易金额维度)
    /// </summary>
    public class RptVipPolicySupportTradeAmtDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_qty { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
    }
}
