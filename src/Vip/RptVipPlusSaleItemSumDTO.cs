/*
 * A report row per item with code, name, item_size and unit_no, plus its sale_money and sale_qty.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleItemSumDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? sale_qty { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
    }
}
