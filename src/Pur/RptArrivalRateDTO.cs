/*
 * Holds one report row and has no logic: the order, item and supplier identity, tax and sale
 * price, the ordered, received and unreceived quantities and amounts, and six pro_code name
 * columns. Every number is nullable, so a missing value stays null rather than 0.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// One item of one approved purchase order (PO) in the arrival-rate report: ordered against
    /// received quantities and amounts, with the item's class and pro_code names.
    /// </summary>
    public class RptArrivalRateDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string sheet_no { get; set; }
        /// <summary>
        /// Unlike the dates in the sheet DTOs, valid_date has no JsonConverter attribute, so
        /// Json.NET writes it in its default date format.
        /// </summary>
        public DateTime? valid_date { get; set; }
        public string item_subno { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_name { get; set; }
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public decimal? purchase_tax { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? real_rat { get; set; }
        public decimal? order_amt { get; set; }
        public decimal? unreal_qty { get; set; }
        public decimal? unreal_amt { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? plus_amt { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
    }
}
