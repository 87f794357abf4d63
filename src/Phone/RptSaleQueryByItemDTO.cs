/*
 * Holds one row of the per-item sales report, with properties named after the query's column
 * aliases; the amounts are nullable decimals.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleQueryByItemDTO : BasePhoneReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public string item_subno { get; set; }
        public decimal? giv_qty { get; set; }
        public decimal? ret_qty { get; set; }
        public decimal? ret_amt { get; set; }
    }
}
