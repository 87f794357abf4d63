/*
 * Holds one report row keyed by sheet, branch and item identifiers, extending BaseReportDTO. Its
 * quantities and amounts are nullable decimals, so a database null stays null instead of becoming
 * zero.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class DCRptQueryByDetailDTO : BaseReportDTO
    {
        public string sheet_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }

        public decimal? stock_qty { get; set; }



        public decimal? check_qty { get; set; }


        public decimal? sheet_amt { get; set; }


        public decimal? balance_qty { get; set; }
        public decimal? pricemoney { get; set; }


    }
}
