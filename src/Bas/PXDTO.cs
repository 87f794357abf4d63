/*
 * Plain data shapes for price-change sheets: a header, the lines with old and new values of each
 * price kind, the items offered to a sheet, and the rows of the sheet list. They hold no logic.
 * The line and item shapes are filled by the PX application service, which maps the stored
 * numbered price columns onto these names.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Header of a price-change sheet (PX, t_pc_price_flow_master): the branches it applies to, the price kinds it changes and the day it takes effect.
    /// </summary>
    public class PXMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string branch_list { get; set; }
        public string branch_area { get; set; }
        /// <summary>The price kinds the sheet changes (comma list).</summary>
        public string price_list { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? valid_date { get; set; }
        public string valid_flag { get; set; }
        public string import_flag { get; set; }
        public string audit_status { get; set; }
    }
    /// <summary>
    /// A line of a price-change sheet: each price before (old_) and after the change.
    /// </summary>
    public class PXDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// price, the new value paired with old_price, is not declared here, so it comes from
        /// BaseBusinessDetailDTO. Each named pair below is filled from one numbered stored pair,
        /// e.g. old_sale_price/sale_price from old_price1/new_price1.
        /// </summary>
        public decimal? old_price { get; set; }
        public decimal? old_sale_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? old_vip_price { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? old_vip_price2 { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? old_vip_price3 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? old_vip_price4 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? old_vip_price5 { get; set; }
        public decimal? vip_price5 { get; set; }
        /// <summary>
        /// base_price, from new_price3, is a separate value from base_price1 to base_price8, which
        /// come from new_base1 to new_base8.
        /// </summary>
        public decimal? old_base_price { get; set; }
        public decimal? base_price { get; set; }
        public decimal? old_base_price1 { get; set; }
        public decimal? base_price1 { get; set; }
        public decimal? old_base_price2 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? old_base_price3 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? old_base_price4 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? old_base_price5 { get; set; }
        public decimal? base_price5 { get; set; }
        public decimal? old_base_price6 { get; set; }
        public decimal? base_price6 { get; set; }
        public decimal? old_base_price7 { get; set; }
        public decimal? base_price7 { get; set; }
        public decimal? old_base_price8 { get; set; }
        public decimal? base_price8 { get; set; }
        public decimal? old_scheme_price { get; set; }
        public decimal? scheme_price { get; set; }
        /// <summary>
        /// sale_min_price and counter_price come from stored pairs 5 and 6.
        /// </summary>
        public decimal? old_sale_min_price { get; set; }
        public decimal? sale_min_price { get; set; }
        public decimal? old_counter_price { get; set; }
        public decimal? counter_price { get; set; }
        public decimal? old_lyrate { get; set; }
        public decimal? lyrate { get; set; }
        /// <summary>
        /// Line in the PX service sets neither avg_rate nor the four difference fields, so sheet
        /// lines read through it carry null here.
        /// </summary>
        public decimal? avg_rate { get; set; }
        public decimal? price_difference { get; set; }
        public decimal? sale_price_difference { get; set; }
        public decimal? price_amount_diff { get; set; }
        public decimal? sale_price_amount_diff { get; set; }
    }
    /// <summary>
    /// An item offered to a price-change sheet, with its prices at the branch.
    /// </summary>
    public class PXItemDTO : BaseItemDTO
    {
        /// <summary>
        /// Class, brand and the price kinds a sheet can change, each filled by Convert2ItemDTO from
        /// the distinct item row. price, stock_qty, avg_cost and the item's identity fields that it
        /// also sets are declared in BaseItemDTO.
        /// </summary>
        public string item_clsno { get; set; }
        public string item_brand { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
        public decimal? base_price { get; set; }
        public decimal? base_price1 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? base_price5 { get; set; }
        public decimal? base_price6 { get; set; }
        public decimal? base_price7 { get; set; }
        public decimal? base_price8 { get; set; }
    }
    /// <summary>
    /// A row of the price-change sheet list.
    /// </summary>
    public class PXOrderDTO
    {
        /// <summary>
        /// One flat row per sheet in the list. The dates are nullable, so a row can carry no
        /// confirm_date or start_date.
        /// </summary>
        public string sheet_no { get; set; }
        public string approved { get; set; }
        public string oper_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string confirm_manName { get; set; }
        public DateTime? confirm_date { get; set; }
        public DateTime? start_date { get; set; }
        public string branch_list { get; set; }
        public string memo { get; set; }
    }
}
