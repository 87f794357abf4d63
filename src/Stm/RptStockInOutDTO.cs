/*
 * Carries one row of the stock ledger report as settable properties with no logic of its own, on
 * top of what BaseReportDTO holds. Next to the moved item it keeps a second item set (c_item_no,
 * c_item_subno, c_item_name), plus branch, supplier, class, brand and batch columns.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One stock movement (t_im_flow) of the stock ledger: sheet, quantities in and out, prices and amounts, balance.
    /// </summary>
    public class RptStockInOutDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public decimal? flow_id { get; set; }

        public string trans_no { get; set; }

        public decimal? balance_qnty { get; set; }

        public string trans_name { get; set; }

        public string item_no { get; set; }

        public string item_subno { get; set; }

        public string item_name { get; set; }

        public string c_item_no { get; set; }

        public string c_item_subno { get; set; }

        public string c_item_name { get; set; }

        public DateTime? oper_date { get; set; }

        public string db_no { get; set; }

        public string sheet_no { get; set; }

        /// <summary>
        /// The in, out, difference, rest and balance quantities are separate nullable decimals;
        /// none is computed from the others here, so each holds only what the query put in it.
        /// </summary>
        public decimal? in_qty { get; set; }

        public decimal? out_qty { get; set; }

        public decimal? difference_qty { get; set; }

        public decimal? rest_qty { get; set; }

        /// <summary>
        /// Each price sits beside its amount, and both are stored as given; nothing here checks
        /// that an amount equals a quantity times a price.
        /// </summary>
        public decimal? in_price { get; set; }

        public decimal? in_amt { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? sale_amt { get; set; }

        public decimal? cost_price { get; set; }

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

        public string memo { get; set; }

        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }
    }
}
