/*
 * Carries one row of the supplier sales ranking by goods report: supplier, branch and item
 * identity, sales totals, profit and rate, stock level and value, and purchase and sale prices.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Core;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// The fields follow the query's column aliases, such as brand_name and stock_price, rather
    /// than the raw table column names.
    /// </summary>
    public class RptSupplierSaleRankingGoodsDTO : BaseReportDTO
    {
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? avg_profitamt { get; set; }
        public decimal? avg_rate { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? stock_price { get; set; }
        public string item_clsname { get; set; }
        public string brand_name { get; set; }
        /// <summary>
        /// This is the only numeric field that is not nullable.
        /// </summary>
        public decimal sale_qty_daily { get; set; }
        public decimal? price { get; set; }
        public decimal? sale_price { get; set; }
    }
}
