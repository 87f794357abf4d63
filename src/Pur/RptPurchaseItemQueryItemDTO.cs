/*
 * Holds one row of the purchase-by-item report as plain settable properties: codes and names are
 * strings, quantities, amounts and prices are nullable decimals, and nothing here computes a
 * value, so whatever fills the row decides each field.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// One item (and supplier) in the purchase report by item: purchases (PI) and returns (RO,
    /// negative) of the approved sheets, free goods, tax split, margin and the sale value.
    /// </summary>
    public class RptPurchaseItemQueryItemDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public decimal? sale_price { get; set; }
        public string item_clsname { get; set; }
        public string item_brandname { get; set; }
        public string main_supcust { get; set; }
        public string supcust_no { get; set; }
        /// <summary>
        /// Every quantity and amount below is nullable, so a field with no value stays null rather
        /// than zero, and any total over these fields must handle null.
        /// </summary>
        public decimal? pi_qty { get; set; }
        public decimal? return_qty { get; set; }
        public decimal? pi_amt { get; set; }
        public decimal? return_amt { get; set; }
        public decimal? give_qty { get; set; }
        public decimal? give_amt { get; set; }
        public decimal? sub_amt_tax { get; set; }
        public decimal? sub_amt_notax { get; set; }
        public decimal? plus_amt { get; set; }
        public decimal? sub_qty { get; set; }
        public decimal? large_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// The six pro_code properties are separate strings that this class neither reads nor
        /// checks.
        /// </summary>
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
    }
}
