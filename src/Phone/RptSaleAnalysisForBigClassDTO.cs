/*
 * Holds one report row per top-level item class: class code and name, net quantity, net sales and
 * profit.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleAnalysisForBigClassDTO : BasePhoneReportDTO
    {
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
    }
}
