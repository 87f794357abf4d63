/*
 * Row shape for the profit analysis; each display mode fills only the columns its query selects,
 * and the rest stay null.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptMakeProfitAnalysisDTO : BasePhoneReportDTO
    {
        public string oper_date { get; set; }
        public string branch_name { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? profit_per { get; set; }
    }
}
