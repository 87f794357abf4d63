/*
 * Carries one row of a stock report keyed by place, branch and item fields, with quantity, amount
 * and price columns next to item, brand, class and supplier descriptions; it adds these columns to
 * what BaseReportDTO already holds.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockQueryPlaceDTO : BaseReportDTO
    {
        public string place_no { get; set; }
        public string place_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_rem { get; set; }
        public string item_supcust { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        /// <summary>
        /// Numeric columns are nullable decimals, so a column the query leaves NULL or does not
        /// return stays null here rather than becoming zero.
        /// </summary>
        public decimal? stock_qty { get; set; }
        public decimal? jcstock_qty { get; set; }
        public decimal? large_qty { get; set; }
        public decimal? cost_price { get; set; }
        public decimal? stock_amt { get; set; }
        public decimal? jcstock_amt { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? stock_sale { get; set; }
        public decimal? base_price { get; set; }
        public decimal? stock_base { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? stock_vip { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string sup_name { get; set; }
        public string item_subname { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string product_area { get; set; }
        /// <summary>
        /// Nothing in this class fills or derives on_the_way_qty or sum_stock_qty; like every other
        /// property, their values come wholly from whatever populates the row.
        /// </summary>
        public decimal? on_the_way_qty { get; set; }
        public decimal? sum_stock_qty { get; set; }
        public decimal? nottax_amt { get; set; }
        public decimal? purchase_spec { get; set; }
        public string item_englishname { get; set; }
        public string sale_flag { get; set; }
    }
}
