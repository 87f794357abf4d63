/*
 * Holds one row of the POS sales ranking, with properties named after the outer query's selected
 * column aliases.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleQueryByPosDTO:BasePhoneReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
    }
}
