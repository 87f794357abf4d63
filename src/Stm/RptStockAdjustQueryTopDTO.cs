/*
 * Holds one row of the stock-adjustment report as settable properties with no logic. Besides the
 * item, sheet, reason and batch columns declared here, it carries whatever BaseReportDTO holds.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One line of an approved stock-adjustment sheet: item, sheet, reason, quantity and amount.
    /// </summary>
    public class RptStockAdjustQueryTopDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string item_no { get; set; }

        public string item_barcode { get; set; }

        public string item_name { get; set; }

        public string item_subno { get; set; }

        public string item_size { get; set; }

        public string unit_no { get; set; }

        public string branch_name { get; set; }

        public string sheet_no { get; set; }

        public string order_name { get; set; }

        public string reason { get; set; }

        /// <summary>
        /// valid_price and sale_price are separate nullable decimals, and either can be null on its
        /// own, so code that multiplies or compares them has to handle null.
        /// </summary>
        public decimal? valid_price { get; set; }

        public string memo { get; set; }

        public decimal? sale_price { get; set; }

        public string db_no { get; set; }

        public decimal? real_qty { get; set; }

        public decimal? sub_amt { get; set; }

        /// <summary>
        /// The two batch dates are nullable and stay null for a row that has none.
        /// </summary>
        public DateTime? produce_date { get; set; }

        public DateTime? valid_date { get; set; }

        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }
    }
}
