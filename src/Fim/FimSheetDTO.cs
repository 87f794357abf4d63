/*
 * Plain data shapes for finance sheets. Each sheet kind is named by a short prefix and split into
 * up to three parts: a master that derives from BaseBusinessMasterDTO, detail lines that derive
 * from BaseSheetDetailDTO, and an order shape for sheet lists that derives from nothing. The
 * classes hold no logic; they only carry values between whatever fills them and whatever reads
 * them. Several prefixes repeat an identical field set, so a change meant for one sheet kind has
 * to be made in each copy by hand.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Besides branch, pay way and a spare amount, the header carries the supplier's account,
    /// address, fax, tax number and phone beside sup_no.
    /// </summary>
    public class CPMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }
        public string pay_way { get; set; }
        public decimal? spare_amt { get; set; }
        public string sup_acct_back { get; set; }
        public string sup_acct_no { get; set; }
        public string sup_addr { get; set; }
        public string sup_fax { get; set; }
        public string sup_no { get; set; }
        public string sup_tax_no { get; set; }
        public string sup_tel { get; set; }
    }
    /// <summary>
    /// Same field set as RPDetailDTO; a field added or retyped in one does not reach the other.
    /// </summary>
    public class CPDetailDTO : BaseSheetDetailDTO
    {
        /// <summary>
        /// already_amt, not_amt, other_amt, sheet_amt and should_amt are non-nullable, so a line
        /// built without them holds 0, which cannot be told apart from an unset amount; discount,
        /// num1 and num2 stay nullable.
        /// </summary>
        public decimal already_amt { get; set; }
        public string chr_selected { get; set; }
        public decimal? discount { get; set; }
        public string memo { get; set; }
        public decimal not_amt { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public decimal other_amt { get; set; }
        public decimal sheet_amt { get; set; }
        public decimal should_amt { get; set; }
        public string voucher_no { get; set; }
    }
    /// <summary>
    /// A lighter header than CPMasterDTO, with branch number and name, pay way and supplier, and no
    /// supplier contact fields.
    /// </summary>
    public class DPMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public string pay_way { get; set; }
        public string sup_no { get; set; }
    }
    /// <summary>
    /// Each line carries its own branch number and name and an acc_date beside the CP-style
    /// amounts, plus coin_no, sheet_amt_native and tax_amt.
    /// </summary>
    public class DPDetailDTO : BaseSheetDetailDTO
    {
        public DateTime? acc_date { get; set; }
        public decimal already_amt { get; set; }
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public string chr_selected { get; set; }
        public string coin_no { get; set; }
        public decimal? discount { get; set; }
        public string memo { get; set; }
        public decimal not_amt { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public decimal other_amt { get; set; }
        public decimal sheet_amt { get; set; }
        /// <summary>
        /// sheet_amt_native is nullable while sheet_amt is not, so a missing native amount stays
        /// null but a missing sheet_amt reads as 0.
        /// </summary>
        public decimal? sheet_amt_native { get; set; }
        public decimal should_amt { get; set; }
        public decimal? tax_amt { get; set; }
        public string voucher_no { get; set; }
    }
    /// <summary>
    /// Holds only a branch number and name; nothing here names the sheet itself.
    /// </summary>
    public class DPOrderDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
    }
    /// <summary>
    /// Header with a start_date to end_date range and nullable totals, so an unset total stays
    /// null; DZMasterDTO repeats these fields exactly and LYMasterDTO adds branch_name.
    /// </summary>
    public class DXMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }
        public DateTime? end_date { get; set; }
        public decimal? get_amt { get; set; }
        public decimal? notax_amt { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public DateTime? start_date { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? sum_amount { get; set; }
        public string sup_no { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? withtax_amt { get; set; }
    }
    /// <summary>
    /// Each line names a branch, an item by item_no, item_subno and item_name, and an oper_date,
    /// with sale quantity and amount, tax, and the sup_ly rate and amount; LYDetailDTO has the same
    /// fields in another order.
    /// </summary>
    public class DXDetailDTO : BaseSheetDetailDTO
    {
        public decimal? ac_amount { get; set; }
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public string item_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? sale_amount { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sup_ly_amount { get; set; }
        public decimal? sup_ly_rate { get; set; }
        public decimal? tax { get; set; }
        public decimal? tax_amount { get; set; }
    }
    /// <summary>
    /// An order class with no fields, like the other empty order classes in this file.
    /// </summary>
    public class DXOrderDTO { }
    public class DZMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }
        public DateTime? end_date { get; set; }
        public decimal? get_amt { get; set; }
        public decimal? notax_amt { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public DateTime? start_date { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? sum_amount { get; set; }
        public string sup_no { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? withtax_amt { get; set; }
    }
    public class DZOrderDTO { }
    /// <summary>
    /// FG header and lines match HBMasterDTO and HBDetailDTO field for field.
    /// </summary>
    public class FGMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }
        /// <summary>
        /// inout_flag is a plain int, so a header built without it holds 0.
        /// </summary>
        public int inout_flag { get; set; }
        public DateTime? pay_date { get; set; }
        public string sup_no { get; set; }
    }
    /// <summary>
    /// Each line names a charge by number and name, with a nullable sub_amt and a remark.
    /// </summary>
    public class FGDetailDTO : BaseSheetDetailDTO
    {
        public string charge_name { get; set; }
        public string charge_no { get; set; }
        public string remark { get; set; }
        public decimal? sub_amt { get; set; }
    }
    /// <summary>
    /// The list row holds only sheet number and amount, the same shape as KBOrderDTO.
    /// </summary>
    public class FGOrderDTO
    {
        public decimal? sheet_amt { get; set; }
        public string sheet_no { get; set; }
    }
    /// <summary>
    /// Lines with no master or order class in this file: an item, a type_no and a nullable
    /// rebate_rate.
    /// </summary>
    public class GFDetailDTO : BaseSheetDetailDTO
    {
        public string item_name { get; set; }
        public string item_no { get; set; }
        public decimal? rebate_rate { get; set; }
        public string type_no { get; set; }
    }
    /// <summary>
    /// Same fields as FGMasterDTO, including the non-nullable inout_flag.
    /// </summary>
    public class HBMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }
        public int inout_flag { get; set; }
        public DateTime? pay_date { get; set; }
        public string sup_no { get; set; }
    }
    public class HBDetailDTO : BaseSheetDetailDTO
    {
        public string charge_name { get; set; }
        public string charge_no { get; set; }
        public string remark { get; set; }
        public decimal? sub_amt { get; set; }
    }
    public class HBOrderDTO { }
    /// <summary>
    /// The DXMasterDTO fields plus branch_name.
    /// </summary>
    public class LYMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public DateTime? end_date { get; set; }
        public decimal? get_amt { get; set; }
        public decimal? notax_amt { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public DateTime? start_date { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? sum_amount { get; set; }
        public string sup_no { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? withtax_amt { get; set; }
    }
    /// <summary>
    /// The DXDetailDTO fields, with branch_no listed first.
    /// </summary>
    public class LYDetailDTO : BaseSheetDetailDTO
    {
        public string branch_no { get; set; }
        public decimal? ac_amount { get; set; }
        public string branch_name { get; set; }
        public string item_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public DateTime? oper_date { get; set; }
        public decimal? sale_amount { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sup_ly_amount { get; set; }
        public decimal? sup_ly_rate { get; set; }
        public decimal? tax { get; set; }
        public decimal? tax_amount { get; set; }
    }
    public class LYOrderDTO { }
    /// <summary>
    /// A header with branch, pay way and sup_no; RPOrderDTO adds the supplier name and the operator
    /// and approver names.
    /// </summary>
    public class RPMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }
        public string pay_way { get; set; }
        public string sup_no { get; set; }
    }
    /// <summary>
    /// Same field set as CPDetailDTO, with the same non-nullable amounts defaulting to 0.
    /// </summary>
    public class RPDetailDTO : BaseSheetDetailDTO
    {
        public decimal already_amt { get; set; }
        public string chr_selected { get; set; }
        public decimal? discount { get; set; }
        public string memo { get; set; }
        public decimal not_amt { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public decimal other_amt { get; set; }
        public decimal sheet_amt { get; set; }
        public decimal should_amt { get; set; }
        public string voucher_no { get; set; }
    }
    /// <summary>A customer receipt (RP) in the sheet list: the customer, the branch it is for, pay way, amount and who made and approved it.</summary>
    public class RPOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string pay_way { get; set; }
        public decimal? sheet_amt { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        public DateTime? work_date { get; set; }
        public string memo { get; set; }
    }
    /// <summary>
    /// The header names a VipId where the other headers here use sup_no.
    /// </summary>
    public class RVMasterDTO : BaseBusinessMasterDTO
    {
        public string VipId { get; set; }
        public string branch_no { get; set; }
        public string pay_way { get; set; }
    }
    /// <summary>
    /// The lines have no already_amt or should_amt; ck_chr_selected and ck_sheet_amt sit beside
    /// chr_selected and sheet_amt.
    /// </summary>
    public class RVDetailDTO : BaseSheetDetailDTO
    {
        public string branch_no { get; set; }
        public string chr_selected { get; set; }
        public string ck_chr_selected { get; set; }
        public decimal? ck_sheet_amt { get; set; }
        public decimal? discount { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// not_amt, other_amt and sheet_amt are non-nullable and read 0 when unset, unlike
        /// ck_sheet_amt and sheet_amt_native, which stay null.
        /// </summary>
        public decimal not_amt { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public decimal other_amt { get; set; }
        public decimal sheet_amt { get; set; }
        public decimal? sheet_amt_native { get; set; }
        public string voucher_no { get; set; }
    }
    public class RVOrderDTO { }
    /// <summary>
    /// Only pay way and supplier, with no branch_no, unlike the CP, DP, RP and RV headers.
    /// </summary>
    public class ZPMasterDTO : BaseBusinessMasterDTO
    {
        public string pay_way { get; set; }
        public string sup_no { get; set; }
    }
    /// <summary>
    /// Every amount here is nullable, unlike in CPDetailDTO, and each line has a review_date.
    /// </summary>
    public class ZPDetailDTO : BaseSheetDetailDTO
    {
        public string chr_selected { get; set; }
        public decimal? discount { get; set; }
        public string memo { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public decimal? other_amt { get; set; }
        public DateTime? review_date { get; set; }
        public decimal? sheet_amt { get; set; }
        public string voucher_no { get; set; }
    }
    public class ZPOrderDTO { }
    /// <summary>
    /// A header with rebate_no, name, type, memo and its begin, end, confirm and stop dates.
    /// </summary>
    public class RebatePlanMasterDTO : BaseBusinessMasterDTO
    {
        public DateTime? begin_date { get; set; }
        public DateTime? confirm_date { get; set; }
        /// <summary>
        /// end_date is a non-nullable DateTime, so a plan built without it holds DateTime.MinValue
        /// while the other dates stay null; RebatePlanOrderDTO makes end_date nullable, so copying
        /// from there into here needs a value when it is null.
        /// </summary>
        public DateTime end_date { get; set; }
        public string rebate_memo { get; set; }
        public string rebate_name { get; set; }
        public string rebate_no { get; set; }
        public string rebate_type { get; set; }
        public DateTime? stop_date { get; set; }
    }
    /// <summary>
    /// Each line ties rebate_no to an object named by obj_type and obj_no, with nullable reg_rate,
    /// bigReg_rate and branch_rate.
    /// </summary>
    public class RebatePlanDetailDTO : BaseSheetDetailDTO
    {
        public decimal? bigReg_rate { get; set; }
        public decimal? branch_rate { get; set; }
        public string chr_selected { get; set; }
        public string obj_no { get; set; }
        public string obj_type { get; set; }
        public string rebate_no { get; set; }
        public decimal? reg_rate { get; set; }
    }
    /// <summary>A rebate plan in the plan list: its period, type, state and who made, approved and stopped it.</summary>
    public class RebatePlanOrderDTO
    {
        public string rebate_no { get; set; }
        public string rebate_name { get; set; }
        public string rebate_type { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        public bool approved { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        public DateTime? confirm_date { get; set; }
        public string stop_man { get; set; }
        public DateTime? stop_date { get; set; }
        public string rebate_memo { get; set; }
    }
    public class FBOrderDTO { }
    /// <summary>
    /// A header with branch, kb_type, supcust_no and voucher_no.
    /// </summary>
    public class KBMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }
        public string kb_type { get; set; }
        public string supcust_no { get; set; }
        public string voucher_no { get; set; }
    }
    /// <summary>
    /// Same shape as FGOrderDTO: sheet number and nullable amount.
    /// </summary>
    public class KBOrderDTO
    {
        public decimal? sheet_amt { get; set; }
        public string sheet_no { get; set; }
    }
    /// <summary>
    /// The item line derives from BaseItemDTO, not BaseSheetDetailDTO, and adds old_price,
    /// new_price and price_balance, all nullable.
    /// </summary>
    public class KBItemDTO : BaseItemDTO
    {
        public decimal? new_price { get; set; }
        public decimal? old_price { get; set; }
        public decimal? price_balance { get; set; }
    }
}
