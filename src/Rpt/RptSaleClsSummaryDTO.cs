/*
 * Holds one row of the class sales summary; the property names match the report query's column
 * aliases so rows map by name, and the numeric columns are nullable.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleClsSummaryDTO : BaseReportDTO
    {
        public string item_clsno_grandfather { get; set; }
        public string item_clsno_father { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? avg_profit_amt { get; set; }
        public decimal? avg_rate { get; set; }
    }
}
