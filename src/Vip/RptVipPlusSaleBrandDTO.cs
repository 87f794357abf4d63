/*
 * A report row per item brand, by code and name, with sale_qty and sale_money.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleBrandDTO : BaseReportDTO
    {
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
    }
}
