/*
 * Carries one row of the stock report grouped by item class: item_clsno is the key and
 * item_clsname the shown name. Its figures are the same set as the brand and top-level class rows,
 * each a nullable decimal that is null when missing.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stock of one item class: quantity, cost, value without tax, boxes, consignment stock.
    /// </summary>
    public class RptStockQueryClassDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public decimal? stock_qty { get; set; }

        public decimal? stock_amt { get; set; }

        public decimal? nottax_amt { get; set; }

        public decimal? large_qty { get; set; }

        public decimal? jcstock_amt { get; set; }

        public decimal? jcstock_qty { get; set; }

        public decimal? stpos_amt { get; set; }

        public decimal? on_the_way_qty { get; set; }

        public decimal? sum_stock_qty { get; set; }
    }
}
