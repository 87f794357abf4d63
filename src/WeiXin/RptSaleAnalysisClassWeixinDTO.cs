/*
 * Holds one report row: branch and item-class keys with their names, plus nullable decimal totals
 * whose names match the query's column aliases.
 */
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class RptSaleAnalysisClassWeixinDTO : Application.Core.BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string branch_clsno { get; set; }

        public string branch_clsname { get; set; }

        public string item_clsno { get;set; }

        public string item_clsname { get; set; }

        public decimal? sale_qty { get; set; }

        public decimal? sale_amt { get; set; }

        public decimal? ret_qty { get; set; }

        public decimal? ret_amt { get; set; }

        /// <summary>
        /// The report query selects no giv_qty, giv_amt or source_amt column.
        /// </summary>
        public decimal? giv_qty { get; set; }

        public decimal? giv_amt { get; set; }

        public decimal? source_amt { get; set; }

        public decimal? pre_amt { get; set; }

        public decimal? sum_qty { get; set; }

        public decimal? sum_amt { get; set; }

        public decimal? not_tax_amt { get; set; }

        public decimal? tax_amt { get; set; }
    }
}
