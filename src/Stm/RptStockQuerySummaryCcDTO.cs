/*
 * Holds one row of the inventory summary report produced through RptStockQuerySummaryCcAppService:
 * item identity and class, brand and supplier descriptions, plus nullable quantity and amount
 * columns.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 进销存汇总表
    /// </summary>
    public class RptStockQuerySummaryCcDTO : BaseReportDTO
    {
        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }


        public string unit_no { get; set; }


        /// <summary>
        /// stock_qty, sale_price, stock_amt, notax_amt, jxc_diff_amt, stock_sale and purchase_qty
        /// carry the same names as the aliases that GetSumSqlString sums.
        /// </summary>
        public decimal? stock_qty { get; set; }

        public decimal? sale_price { get; set; }


        /// <summary>
        /// avg_price and purchase_tax are not in the service's totals expression, so the totals row
        /// does not sum them.
        /// </summary>
        public decimal? avg_price { get; set; }

        public decimal? stock_amt { get; set; }

        public decimal? notax_amt { get; set; }

        public decimal? jxc_diff_amt { get; set; }

        public decimal? stock_sale { get; set; }

        public decimal? purchase_qty { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string item_subno { get; set; }

        public string item_subname { get; set; }

        public string main_supcust { get; set; }

        public string sup_name { get; set; }

        public decimal? purchase_tax { get; set; }
    }
}
