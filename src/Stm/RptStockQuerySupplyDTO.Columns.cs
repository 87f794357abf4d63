namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The columns of one supplier's row of the supplier stock report (RptStockQuerySupplyAppService):
    /// the stock of the supplier's items, at cost and without tax, in purchase units, consignment and
    /// in-transit stock. stpos_amt is summed by the report but is not a column here.
    /// </summary>
    public partial class RptStockQuerySupplyDTO
    {
        public string supcust_no { get; set; }

        public string sup_name { get; set; }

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
