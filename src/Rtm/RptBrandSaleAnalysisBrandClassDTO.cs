/*
 * Row shape for the brand-by-class sales report. Each property name equals a lowercase column
 * alias of its query.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 品牌分析报表大类DTO（按品牌表头，大类分组）
    /// </summary>
    public class RptBrandSaleAnalysisBrandClassDTO : BaseReportDTO
    {
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? ret_qty { get; set; }
        public decimal? ret_amt { get; set; }
        public decimal? giv_qty { get; set; }
        public decimal? giv_amt { get; set; }
        public decimal? pre_amt { get; set; }
        /// <summary>
        /// sum_qty and sum_amt arrive already derived by the query: sale minus return plus gift
        /// quantity, and sale minus return amount.
        /// </summary>
        public decimal? sum_qty { get; set; }
        public decimal? sum_amt { get; set; }
    }
}
