/*
 * Represents one item's stock in one branch as settable properties with no logic, besides what
 * BaseReportDTO holds. Each price sits next to a stock value field (sale_price with stock_sale,
 * vip_price with stock_vip, base_price with stock_base), while stock_scheme has no price field
 * beside it.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stock of one item in one branch, with its prices and the stock valued at cost, retail, wholesale and scheme prices.
    /// </summary>
    public class RptStockQueryWSDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string sale_flag { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        public decimal? stock_qty { get; set; }

        public decimal? stock_amt { get; set; }

        public decimal? nottax_amt { get; set; }

        /// <summary>
        /// purchase_spec is carried next to large_qty; nothing here computes large_qty from it or
        /// from stock_qty.
        /// </summary>
        public decimal? purchase_spec { get; set; }

        public decimal? large_qty { get; set; }

        public decimal? cost_price { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? stock_sale { get; set; }

        public decimal? base_price { get; set; }

        public decimal? stock_base { get; set; }

        public decimal? stock_scheme { get; set; }

        public decimal? vip_price { get; set; }

        public decimal? stock_vip { get; set; }

        public string item_subno { get; set; }

        public string item_rem { get; set; }

        public string item_supcust { get; set; }

        public string unit_no { get; set; }

        public string item_size { get; set; }

        public string item_clsno { get; set; }

        public string item_brand { get; set; }

        public string branch_clsno { get; set; }

        public string sup_name { get; set; }

        public string item_clsname { get; set; }

        public string item_brandname { get; set; }

        public string branch_clsname { get; set; }

        /// <summary>
        /// jcstock_amt and jcstock_qty, like on_the_way_qty and sum_stock_qty below, are separate
        /// nullable decimals; nothing here adds any of them into stock_qty or into each other.
        /// </summary>
        public decimal? jcstock_amt { get; set; }

        public decimal? jcstock_qty { get; set; }

        /// <summary>
        /// The pro_code and name fields are plain strings with no length or format rule here, so
        /// empty and null are both accepted.
        /// </summary>
        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

        public string pro_code7 { get; set; }

        public string pro_code8 { get; set; }

        public string pro_code9 { get; set; }

        public string item_subname { get; set; }

        public string item_englishname { get; set; }

        public decimal? on_the_way_qty { get; set; }

        public decimal? sum_stock_qty { get; set; }
    }
}
