/*
 * Gives one row of the stock movement summary as settable properties with no logic, besides what
 * BaseReportDTO holds: totals in and out per branch, item and batch, their average prices, and the
 * item's supplier, class and brand.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Net stock movement of one branch, item and batch over the period: quantities and amounts in and out.
    /// </summary>
    public class RptStockInOutSummaryDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string item_no { get; set; }

        public string item_subno { get; set; }

        public string item_name { get; set; }

        public decimal? in_qty { get; set; }

        /// <summary>
        /// in_avg_price and out_avg_price are stored values, not worked out here from the amounts
        /// and quantities, so they stay null when the query leaves them out.
        /// </summary>
        public decimal? in_avg_price { get; set; }

        public decimal? in_amt { get; set; }

        public decimal? out_qty { get; set; }

        public decimal? out_amt { get; set; }

        public decimal? out_avg_price { get; set; }

        public decimal? sale_amt { get; set; }

        public decimal? cost_amt { get; set; }

        public string item_size { get; set; }

        public string unit_no { get; set; }

        public string supcust_no { get; set; }

        public string sup_name { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string item_barcode { get; set; }

        public DateTime? produce_date { get; set; }

        public DateTime? valid_date { get; set; }

        public string t_pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

        /// <summary>
        /// stock_qty is set apart from the in and out totals above and is null when no value is
        /// given.
        /// </summary>
        public decimal? stock_qty { get; set; }
    }
}
