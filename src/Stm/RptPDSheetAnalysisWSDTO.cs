/*
 * Holds one per-branch row of the check-sheet summary built by RptPDSheetAnalysisWSAppService.
 * Each numeric property takes one SUM alias from that query and is nullable because SQL SUM can
 * return NULL.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisWSDTO : Core.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? check_qty { get; set; }
        public decimal? balance_qty { get; set; }
        public decimal? in_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? salePrice { get; set; }
        public decimal? inPrice { get; set; }
    }
}
