using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stock of one branch: quantity, cost, value without tax, boxes, consignment and in-transit stock.
    /// </summary>
    public class RptStockQueryBranchDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public decimal? stock_qty { get; set; }

        public decimal? stock_amt { get; set; }

        public decimal? nottax_amt { get; set; }

        public decimal? large_qty { get; set; }

        public decimal? jcstock_amt { get; set; }

        public decimal? jcstock_qty { get; set; }

        public decimal? on_the_way_qty { get; set; }

        public decimal? sum_stock_qty { get; set; }
    }
}
