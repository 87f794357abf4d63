/*
 * Holds one row of a per-item check-sheet report: branch, sheet, item, class, brand and unit codes
 * with their display names, plus a stock quantity that may be null.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisLessDTO : Core.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sheet_no { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public decimal? stock_qty { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string unit_no { get; set; }
    }
}
