/*
 * A report row per item class, by code and name, with sale_qty and sale_money.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleClassDTO : BaseReportDTO
    {
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
    }
}
