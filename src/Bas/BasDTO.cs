/*
 * Carries rows between the base-data queries and their screens: branch trees and settings, item
 * pickers, big-screen chart series and four report row shapes. Every type is a plain property bag
 * with no logic, so any rule tying one field to another lives in the query or service that fills
 * it. Five of the twelve types derive from Core.BaseReportDTO, and the others stand alone. Decimal
 * and DateTime columns are mostly nullable, so a row whose source value is absent comes through as
 * null rather than zero. Flag columns are held as strings.
 */
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Sales by area on the big screen day data; no query fills it yet.
    /// </summary>
    public class AreaSaleDto
    {
    }
    /// <summary>
    /// A branch as a tree node of the branch SKU settings: Id its number, Name "[number]name".
    /// </summary>
    public class BranchInfoDTO
    {
        /// <summary>
        /// The branch number on its own, so a selected node can be matched without parsing the
        /// number back out of the bracketed Name text.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Display text only: it is built from both the number and the name, so it changes when
        /// either does and cannot serve as a key.
        /// </summary>
        public string Name { get; set; }
    }
    /// <summary>
    /// A branch and whether it has appointment settings (has_set "1").
    /// </summary>
    public class BranchSetDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        /// <summary>
        /// A string flag, not a bool, so test it against "1"; by that rule null or any other value
        /// reads as a branch without appointment settings.
        /// </summary>
        public string has_set { get; set; }
    }
    /// <summary>
    /// An item of a branch with its price, sale flag and stock, for the branch item settings.
    /// </summary>
    public class BranchSettingDTO : Core.BaseReportDTO
    {
        public string item_clsno { get; set; }
        public string item_no { get; set; }
        public string branch_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }
        public string item_brand { get; set; }
        /// <summary>
        /// price and sale_price are both nullable and kept apart; a null means the row carried no
        /// value, which is not the same as a zero price when comparing or summing.
        /// </summary>
        public decimal? price { get; set; }
        public decimal? sale_price { get; set; }
        /// <summary>
        /// Same string type as BranchSettingItemDto.sale_flag, so a value read here can be copied
        /// into a change request without conversion.
        /// </summary>
        public string sale_flag { get; set; }
        public string main_supcust { get; set; }
        /// <summary>
        /// Nullable here but plain decimal in BranchSettingItemDto, so copying it across needs a
        /// fallback such as ?? 0; assigning decimal? to decimal does not compile without one.
        /// </summary>
        public decimal? stock_qty { get; set; }
    }
    /// <summary>
    /// An item of a branch to stop, stop buying, take out of or return to service.
    /// </summary>
    public class BranchSettingItemDto
    {
        public string branch_no { get; set; }
        public string item_no { get; set; }
        public string sale_flag { get; set; }
        /// <summary>
        /// Non-nullable, so an object built without setting it holds 0; code cannot tell a missing
        /// stock quantity from a true zero.
        /// </summary>
        public decimal stock_qty { get; set; }
    }
    /// <summary>
    /// An item offered to the TV display settings.
    /// </summary>
    public class ItemTVBaseDTO
    {
        /// <summary>
        /// ItemTVShowSetAppService.Convert2ItemDTO fills all eight fields of this type one to one
        /// from DistinctInnerItemInfo, so a field added here stays empty until that projection sets
        /// it too.
        /// </summary>
        public string item_name { get; set; }
        public string item_no { get; set; }
        public string item_rem { get; set; }
        public string item_size { get; set; }
        public string item_subno { get; set; }
        /// <summary>
        /// price and stock_qty are nullable, so a null from the source item stays null here instead
        /// of turning into 0.
        /// </summary>
        public decimal? price { get; set; }
        public decimal? stock_qty { get; set; }
        public string unit_no { get; set; }
    }
    /// <summary>
    /// The month's sales by five-day period on the big screen: period labels and amounts.
    /// </summary>
    public class MonthSaleDto
    {
        /// <summary>
        /// Parallel to SaleTime: the amount at index i belongs to the period labelled SaleTime[i],
        /// so both lists must be filled in the same order and to the same length; for example
        /// SaleAmount[2] is the third period's total.
        /// </summary>
        public List<decimal> SaleAmount { get; set; }
        /// <summary>
        /// The class creates neither list; a new MonthSaleDto holds null in both until the filler
        /// assigns them.
        /// </summary>
        public List<string> SaleTime { get; set; }
    }
    /// <summary>
    /// A till sale line of the item sale query.
    /// </summary>
    public class RptAItemSaleQueryDTO : Core.BaseReportDTO
    {
        public string flow_no { get; set; }
        public decimal? flow_id { get; set; }
        public DateTime? oper_date { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public string item_clsno { get; set; }
        public string item_brand { get; set; }
        public string supcust_no { get; set; }
        public string item_barcode { get; set; }
        public string sell_way { get; set; }
        /// <summary>
        /// Quantity, price and amount sit side by side, but the class does no arithmetic: whatever
        /// ties sale_amt to sale_qty and sale_price is decided by the query that fills the row.
        /// </summary>
        public decimal? sale_qty { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? source_price { get; set; }
        public decimal? source_amt { get; set; }
        public decimal? in_price { get; set; }
        public decimal? in_amt { get; set; }
        public string oper_id { get; set; }
        public string sale_man { get; set; }
        public string card_no { get; set; }
    }
    /// <summary>
    /// A row of the branch item archive report.
    /// </summary>
    public class RptBranchItemQueryDTO : Core.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_subname { get; set; }
        public string item_clsno { get; set; }
        public string item_brand { get; set; }
        public string product_area { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        /// <summary>
        /// This branch row stops at vip_price5 and base_price5, while RptItemQueryDTO goes on to
        /// base_price8, so a mapping from that type to this one drops base_price6 to base_price8.
        /// </summary>
        public decimal? scheme_price { get; set; }
        public decimal? base_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
        public decimal? base_price1 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? base_price5 { get; set; }
        public decimal? price { get; set; }
        public decimal? sale_min_price { get; set; }
        public string c { get; set; }
        public string main_supcust { get; set; }
        public string d { get; set; }
        public string item_sup_flag { get; set; }
        public DateTime? build_date { get; set; }
        public DateTime? modify_date { get; set; }
        public string last_modi_man { get; set; }
        public string build_man { get; set; }
        public decimal? change_price { get; set; }
        public string en_dis { get; set; }
        public string en_gift { get; set; }
        public string e { get; set; }
        public string sale_flag { get; set; }
        public string vip_acc_flag { get; set; }
        public decimal? purchase_tax { get; set; }
        public decimal? sale_tax { get; set; }
        public decimal? vip_acc_num { get; set; }
        public string item_stock { get; set; }
        public string f { get; set; }
        public string combine_sta { get; set; }
        public string base_sn_flag { get; set; }
        public string g { get; set; }
        public string measure_flag { get; set; }
        /// <summary>
        /// Typed string, unlike every price column here, so it cannot be summed or compared
        /// numerically without parsing.
        /// </summary>
        public string branch_price { get; set; }
        /// <summary>
        /// Only pro_code1 to pro_code6 exist here; RptItemQueryDTO and the item query types carry
        /// up to pro_code9, so codes 7 to 9 have no field on this row.
        /// </summary>
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
    }
    /// <summary>
    /// A row of the item archive report: the item, its prices at the branch, codes and flags.
    /// </summary>
    public class RptItemQueryDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// Names travel beside their codes here (item_clsname, item_brandname, supcust_name), so
        /// the report shows them without a second lookup; the code fields remain the keys.
        /// </summary>
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_subname { get; set; }
        public string item_englishname { get; set; }
        public decimal? vip_acc_num { get; set; }
        public string item_supcust { get; set; }
        public string item_rem { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public decimal? purchase_spec { get; set; }
        public string product_area { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? base_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
        public decimal? base_price1 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? base_price5 { get; set; }
        /// <summary>
        /// base_price6 to base_price8 exist only on this row type among the report rows in this
        /// file.
        /// </summary>
        public decimal? base_price6 { get; set; }
        public decimal? base_price7 { get; set; }
        public decimal? base_price8 { get; set; }
        public decimal? price { get; set; }
        public decimal? return_rate { get; set; }
        public decimal? return_rate_p { get; set; }
        public decimal? sale_min_price { get; set; }
        public string supcust_no { get; set; }
        public string supcust_name { get; set; }
        public string d { get; set; }
        public decimal? last_valid_price { get; set; }
        public string item_sup_flag { get; set; }
        public DateTime? build_date { get; set; }
        public DateTime? modify_date { get; set; }
        public string last_modi_man { get; set; }
        public string build_man { get; set; }
        public decimal? change_price { get; set; }
        public string en_dis { get; set; }
        public string en_gift { get; set; }
        public string e { get; set; }
        public string sale_flag { get; set; }
        public string vip_acc_flag { get; set; }
        public decimal? purchase_tax { get; set; }
        public decimal? sale_tax { get; set; }
        public string item_stock { get; set; }
        public string f { get; set; }
        public string combine_sta { get; set; }
        public string base_sn_flag { get; set; }
        public string g { get; set; }
        public string measure_flag { get; set; }
        public string branch_price { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string pro_code7 { get; set; }
        public string pro_code8 { get; set; }
        public string pro_code9 { get; set; }
        /// <summary>
        /// avg_rate, gross_profit_rate and cost_price are plain nullable values; the DTO computes
        /// none of them, so each must already be worked out by the query.
        /// </summary>
        public decimal? avg_rate { get; set; }
        public string stock_type { get; set; }
        public decimal? gross_profit_rate { get; set; }
        public decimal? cost_price { get; set; }
    }
    /// <summary>
    /// An item line of an approved price-change sheet, each price before (old_) and after.
    /// </summary>
    public class RptPriceChangeQueryDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// Each row is one item line, so a sheet with several items repeats the same sheet_no on
        /// several rows.
        /// </summary>
        public string sheet_no { get; set; }
        public DateTime? oper_date { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// A single string beside the single branch_no; the DTO does not split it into separate
        /// branches.
        /// </summary>
        public string branch_list { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public string item_clsno { get; set; }
        /// <summary>
        /// The first pair breaks the naming: old_price pairs with new_price, not with a field named
        /// price; every other pair is old_X with X, for example old_vip_price with vip_price.
        /// </summary>
        public decimal? old_price { get; set; }
        public decimal? new_price { get; set; }
        public decimal? old_sale_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? old_vip_price { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? old_base_price { get; set; }
        public decimal? base_price { get; set; }
        public decimal? old_scheme_price { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? old_sale_min_price { get; set; }
        public decimal? sale_min_price { get; set; }
        public string oper_id { get; set; }
        public string confirm_man { get; set; }
        public string memo { get; set; }
    }
    /// <summary>
    /// An item's supplier at a branch (t_pc_branch_price), for self-purchase settings.
    /// </summary>
    public class SelfpurchaseInfoDTO
    {
        public string branch_no { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        /// <summary>
        /// supcust_no is the supplier key; sup_name is carried alongside it only for display.
        /// </summary>
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        /// <summary>
        /// Nullable, so a null rate stays distinct from a zero rate.
        /// </summary>
        public decimal? sup_rate { get; set; }
    }
}
