/*
 * Carries one row of the stock report grouped by brand: item_brand is the key and item_brandname
 * the shown name. Every figure is a nullable decimal, so a missing value arrives as null rather
 * than zero.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stock of one item brand: quantity, cost, value without tax, boxes, consignment stock.
    /// </summary>
    public class RptStockQueryBrandDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public decimal? stock_qty { get; set; }

        public decimal? stock_amt { get; set; }

        public decimal? nottax_amt { get; set; }

        public decimal? large_qty { get; set; }

        public decimal? jcstock_amt { get; set; }

        public decimal? jcstock_qty { get; set; }

        public decimal? stpos_amt { get; set; }

        /// <summary>
        /// In-transit quantity, held apart from stock_qty.
        /// </summary>
        public decimal? on_the_way_qty { get; set; }

        public decimal? sum_stock_qty { get; set; }
    }
}
