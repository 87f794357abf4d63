/*
 * Plain data shapes for the wholesale sheets, with no behaviour, shared state or required call
 * order. Each of the four prefixes SO, RI, SS and MM has a master type over BaseBusinessMasterDTO,
 * a detail type over BaseBusinessDetailDTO, an order type and an item type over BaseItemDTO. SO
 * also has SOItemExDTO and two express types. Every member is an auto-property, so setting one
 * never changes another, and any link between fields must be kept by the code that fills them.
 * Most numbers and dates are nullable, so null can stand for "not set".
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// isStop is a plain bool, unlike the nullable members beside it. An instance that never sets
    /// it reads false, so "not stopped" and "not filled" look the same.
    /// </summary>
    public class SOMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public string car_id { get; set; }
        public string cust_name { get; set; }
        public string cust_no { get; set; }
        public DateTime? delivery_date { get; set; }
        public decimal? dis_amt { get; set; }
        public decimal? discount { get; set; }
        public bool isStop { get; set; }
        public string other1 { get; set; }
        public DateTime? pay_date { get; set; }
        public string pay_way { get; set; }
        public string sale_man { get; set; }
        public string voucher_no { get; set; }
    }
    /// <summary>
    /// produce_date and valid_date are DateTime? here, but SOItemDTO holds the same names as
    /// strings. Copying an item into a detail line therefore needs parsing, and going the other way
    /// needs formatting. valid_days is decimal?, while not_sale_days is int?.
    /// </summary>
    public class SODetailDTO : BaseBusinessDetailDTO
    {
        public decimal? amt { get; set; }
        public decimal? amt_b { get; set; }
        public decimal? avg_amt { get; set; }
        public decimal? base_price { get; set; }
        public decimal? bj { get; set; }
        public decimal? bjcan { get; set; }
        /// <summary>
        /// box_conn_qty is text, not a number, even though the quantities around it are decimal?.
        /// Any arithmetic on it has to parse it first.
        /// </summary>
        public string box_conn_qty { get; set; }
        public decimal? com_price { get; set; }
        public decimal? dh { get; set; }
        public decimal? dhrate { get; set; }
        public decimal? discounted_amt { get; set; }
        public decimal? gp_rate_amt { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsname { get; set; }
        public string item_clsno { get; set; }
        public string main_supcust { get; set; }
        public int? not_sale_days { get; set; }
        public decimal? not_tax_amt { get; set; }
        public decimal? orgi_amt { get; set; }
        public decimal? orgi_large_qty { get; set; }
        public decimal? orgi_price { get; set; }
        public decimal? orgi_real_qty { get; set; }
        public decimal? orgi_send_qty { get; set; }
        /// <summary>
        /// package_ratio is int?, and mixing it with the decimal? members gives a lifted decimal
        /// result. Any null operand makes that result null: for example, total_qty 12 times a null
        /// package_ratio is null, not 0, and the null carries on into every sum built on it unless
        /// it is coalesced.
        /// </summary>
        public int? package_ratio { get; set; }
        public string place_name { get; set; }
        public string place_no { get; set; }
        public decimal? preStock_Qty { get; set; }
        public decimal? presell_qty { get; set; }
        public string price_typ { get; set; }
        public DateTime? produce_date { get; set; }
        public string product_area { get; set; }
        public decimal? profit_per { get; set; }
        public decimal? rate { get; set; }
        public decimal? rateamt { get; set; }
        public decimal? retail_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? send_amt { get; set; }
        public decimal? send_qty { get; set; }
        public string supply_no { get; set; }
        public decimal? total_qty { get; set; }
        public decimal? untaxed_income { get; set; }
        public DateTime? valid_date { get; set; }
        public decimal? valid_days { get; set; }
        public decimal? valid_price { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? yfdhj { get; set; }
    }
    /// <summary>
    /// SOOrderDTO has the same two members as RIOrderDTO and SSOrderDTO, but they are separate
    /// types. One cannot be passed where another is expected, so the values have to be copied
    /// across.
    /// </summary>
    public class SOOrderDTO
    {
        public decimal? sheet_amt { get; set; }
        public string sheet_no { get; set; }
    }
    /// <summary>
    /// The ten pcode members are independent strings, and both dates are strings here. Compare
    /// SODetailDTO, which types those dates as DateTime?.
    /// </summary>
    public class SOItemDTO : BaseItemDTO
    {
        public string SeasonalGoods { get; set; }
        public decimal? base_price { get; set; }
        public string box_conn_qty { get; set; }
        public decimal? com_price { get; set; }
        public string item_barcode { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsname { get; set; }
        public string item_clsno { get; set; }
        public string item_no_type { get; set; }
        public string main_supcust { get; set; }
        public int? not_sale_days { get; set; }
        public decimal? num1 { get; set; }
        public decimal? orgi_amt { get; set; }
        public decimal? orgi_price { get; set; }
        public int? package_ratio { get; set; }
        public string par { get; set; }
        public string pcode1 { get; set; }
        public string pcode10 { get; set; }
        public string pcode2 { get; set; }
        public string pcode3 { get; set; }
        public string pcode4 { get; set; }
        public string pcode5 { get; set; }
        public string pcode6 { get; set; }
        public string pcode7 { get; set; }
        public string pcode8 { get; set; }
        public string pcode9 { get; set; }
        public string produce_date { get; set; }
        public string product_area { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_tax { get; set; }
        public decimal? send_amt { get; set; }
        public decimal? total_qty { get; set; }
        public decimal? untaxed_income { get; set; }
        /// <summary>
        /// valid_date is text here, so no date validation happens when it is set. Its format
        /// depends on whatever fills it.
        /// </summary>
        public string valid_date { get; set; }
        public decimal? vip_price { get; set; }
    }
    /// <summary>
    /// SOItemExDTO declares no members, so it has exactly the shape of SOItemDTO. By inheritance it
    /// can go wherever SOItemDTO is accepted, but not the other way round.
    /// </summary>
    public class SOItemExDTO : SOItemDTO { }
    /// <summary>
    /// SOExpressDTO and SOExpressGridDTO carry the express name, number and memo under names
    /// spelled differently (ExpressName versus express_name), so a copy that matches by name will
    /// not pair them. SheetNo exists only here, and Oper_date exists only in the grid type.
    /// </summary>
    public class SOExpressDTO
    {
        public string ExpressName { get; set; }
        public string ExpressNo { get; set; }
        /// <summary>
        /// Id is a non-nullable long, so an unset Id reads 0 and cannot be told apart from an Id of
        /// 0.
        /// </summary>
        public long Id { get; set; }
        public string Memo { get; set; }
        public string SheetNo { get; set; }
    }
    public class SOExpressGridDTO
    {
        public long Id { get; set; }
        public DateTime? Oper_date { get; set; }
        public string express_name { get; set; }
        public string express_no { get; set; }
        public string memo { get; set; }
    }
    /// <summary>
    /// Compared with SOMasterDTO, this type adds car_no and last_amt and lacks delivery_date,
    /// discount and dis_amt. Code shared between the two masters can only rely on the members they
    /// both declare or inherit.
    /// </summary>
    public class RIMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public string car_id { get; set; }
        public string car_no { get; set; }
        public string cust_name { get; set; }
        public string cust_no { get; set; }
        public bool isStop { get; set; }
        public decimal? last_amt { get; set; }
        public string other1 { get; set; }
        public DateTime? pay_date { get; set; }
        public string pay_way { get; set; }
        public string sale_man { get; set; }
        public string voucher_no { get; set; }
    }
    /// <summary>
    /// This detail names its cost avg_cost, where SODetailDTO uses avg_amt. Of the detail types
    /// here, only this one has pack_real_qty, optional_large_qty, optional_packqty,
    /// price_or_packqty and com_unit.
    /// </summary>
    public class RIDetailDTO : BaseBusinessDetailDTO
    {
        public decimal? avg_cost { get; set; }
        public decimal? base_price { get; set; }
        public string box_conn_qty { get; set; }
        public decimal? com_price { get; set; }
        public string com_unit { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsname { get; set; }
        public string item_clsno { get; set; }
        public string main_supcust { get; set; }
        public decimal? not_tax_amt { get; set; }
        public decimal? optional_large_qty { get; set; }
        public decimal? optional_packqty { get; set; }
        public decimal? orgi_amt { get; set; }
        public decimal? orgi_large_qty { get; set; }
        public decimal? orgi_price { get; set; }
        public decimal? orgi_real_qty { get; set; }
        public decimal? orgi_send_qty { get; set; }
        public decimal? pack_real_qty { get; set; }
        public int? package_ratio { get; set; }
        public string place_name { get; set; }
        public string place_no { get; set; }
        public decimal? price_or_packqty { get; set; }
        public DateTime? produce_date { get; set; }
        public string product_area { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? send_amt { get; set; }
        public decimal? send_qty { get; set; }
        public decimal? total_qty { get; set; }
        public DateTime? valid_date { get; set; }
        public decimal? valid_days { get; set; }
        public decimal? valid_price { get; set; }
        public decimal? vip_price { get; set; }
    }
    public class RIOrderDTO
    {
        public decimal? sheet_amt { get; set; }
        public string sheet_no { get; set; }
    }
    /// <summary>
    /// Beside SOItemDTO, this item type adds SettlementTypes and item_prop and has no pcode members
    /// or item_no_type. Like SOItemDTO, it keeps produce_date and valid_date as strings.
    /// </summary>
    public class RIItemDTO : BaseItemDTO
    {
        public string SeasonalGoods { get; set; }
        public string SettlementTypes { get; set; }
        public decimal? base_price { get; set; }
        public string box_conn_qty { get; set; }
        public decimal? com_price { get; set; }
        public string item_barcode { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsname { get; set; }
        public string item_clsno { get; set; }
        public string item_prop { get; set; }
        public string main_supcust { get; set; }
        public int? not_sale_days { get; set; }
        public decimal? num1 { get; set; }
        public decimal? orgi_amt { get; set; }
        public decimal? orgi_price { get; set; }
        public int? package_ratio { get; set; }
        public string produce_date { get; set; }
        public string product_area { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_tax { get; set; }
        public decimal? send_amt { get; set; }
        public decimal? total_qty { get; set; }
        public string valid_date { get; set; }
        public decimal? vip_price { get; set; }
    }
    /// <summary>
    /// This is the smallest master. It has valid_date but none of the pay_way, pay_date or
    /// voucher_no members that the SO and RI masters carry, and isStop again defaults to false.
    /// </summary>
    public class SSMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }
        public string car_id { get; set; }
        public string cust_no { get; set; }
        public decimal? discount { get; set; }
        public bool isStop { get; set; }
        public string sale_man { get; set; }
        public DateTime? valid_date { get; set; }
    }
    /// <summary>
    /// purchase_spec appears only in this detail type. Unlike the SO and RI details, it has no
    /// produce_date, valid_date or send_amt.
    /// </summary>
    public class SSDetailDTO : BaseBusinessDetailDTO
    {
        public decimal? avg_cost { get; set; }
        public decimal? base_price { get; set; }
        public string box_conn_qty { get; set; }
        public decimal? com_price { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsname { get; set; }
        public string item_clsno { get; set; }
        public string main_supcust { get; set; }
        public decimal? orgi_amt { get; set; }
        public decimal? orgi_price { get; set; }
        public int? package_ratio { get; set; }
        public string place_name { get; set; }
        public string place_no { get; set; }
        public decimal? purchase_spec { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? send_qty { get; set; }
        public decimal? total_qty { get; set; }
        public decimal? valid_price { get; set; }
        public decimal? vip_price { get; set; }
    }
    public class SSOrderDTO
    {
        public decimal? sheet_amt { get; set; }
        public string sheet_no { get; set; }
    }
    /// <summary>
    /// SSItemDTO has no barcode, date or place members, and sale_tax is its only tax field. The
    /// members it shares with SOItemDTO have the same names and types.
    /// </summary>
    public class SSItemDTO : BaseItemDTO
    {
        public decimal? sale_tax { get; set; }
        public string SeasonalGoods { get; set; }
        public decimal? base_price { get; set; }
        public string box_conn_qty { get; set; }
        public decimal? com_price { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsname { get; set; }
        public string item_clsno { get; set; }
        public string item_no_type { get; set; }
        public string main_supcust { get; set; }
        public decimal? num1 { get; set; }
        public decimal? orgi_amt { get; set; }
        public decimal? orgi_price { get; set; }
        public int? package_ratio { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? total_qty { get; set; }
        public decimal? vip_price { get; set; }
    }
    /// <summary>
    /// This master holds order_man rather than sale_man and deliveryAreaId rather than a customer
    /// number. pay_way, pay_date and voucher_no match the SO and RI masters by name and type.
    /// </summary>
    public class MMMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }
        public string deliveryAreaId { get; set; }
        public decimal? discount { get; set; }
        public bool isStop { get; set; }
        public string order_man { get; set; }
        public string other1 { get; set; }
        public DateTime? pay_date { get; set; }
        public string pay_way { get; set; }
        public DateTime? valid_date { get; set; }
        public string voucher_no { get; set; }
    }
    /// <summary>
    /// Some members here are non-nullable: Id (decimal), plan_id (int), and haveSetMaster and
    /// isSetMaster (bool). When unset they read 0 or false rather than null, while every other
    /// number and date in this type is nullable.
    /// </summary>
    public class MMDetailDTO : BaseBusinessDetailDTO
    {
        public string AllocaLocationNo { get; set; }
        public string AreaId { get; set; }
        public string AreaName { get; set; }
        public string CardId { get; set; }
        public decimal? DeliverQty { get; set; }
        public DateTime? DeliveryTime { get; set; }
        public string DeliveryTimeName { get; set; }
        /// <summary>
        /// Id is decimal here but long in the express types, so moving an Id between them needs an
        /// explicit conversion.
        /// </summary>
        public decimal Id { get; set; }
        public string SheetTypeNo { get; set; }
        public string TempBakCode { get; set; }
        public string VipAddress { get; set; }
        public string VipName { get; set; }
        public string WarehouseNo { get; set; }
        public string bar_type { get; set; }
        public decimal? base_price { get; set; }
        public string batch_no { get; set; }
        public decimal? box_qty { get; set; }
        public string brand_no { get; set; }
        public decimal? bulk_qty { get; set; }
        public string cost_flag { get; set; }
        public string disp_no { get; set; }
        public bool haveSetMaster { get; set; }
        public string ibs_reason { get; set; }
        public decimal? in_tax { get; set; }
        public bool isSetMaster { get; set; }
        public string item_bar { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsname { get; set; }
        public string item_clsno { get; set; }
        public string line_no { get; set; }
        public string main_supcust { get; set; }
        public DateTime? make_int_date { get; set; }
        public decimal? net_tax_rate { get; set; }
        public int? not_sale_days { get; set; }
        public decimal? numConvertBoxUnit { get; set; }
        public decimal? numConvertBulkUnit { get; set; }
        public decimal? numConvertStandardUnit { get; set; }
        public decimal? orgi_amt { get; set; }
        public decimal? orgi_large_qty { get; set; }
        public decimal? orgi_price { get; set; }
        public decimal? orgi_real_qty { get; set; }
        public decimal? orgi_send_qty { get; set; }
        public decimal? out_tax { get; set; }
        /// <summary>
        /// overdue_int_date is a DateTime?, and the three overdue_int_date_ string members beside
        /// it are separate auto-properties. Setting one leaves the others unchanged, so whatever
        /// fills them has to keep them consistent.
        /// </summary>
        public DateTime? overdue_int_date { get; set; }
        public string overdue_int_date_V { get; set; }
        public string overdue_int_date_d { get; set; }
        public string overdue_int_date_m { get; set; }
        public int? package_ratio { get; set; }
        public string place_name { get; set; }
        public string place_no { get; set; }
        public int plan_id { get; set; }
        public string price_flag { get; set; }
        public DateTime? produce_date { get; set; }
        public string product_area { get; set; }
        public string reason_code { get; set; }
        public decimal? retail_amt { get; set; }
        public decimal? retail_net_amt { get; set; }
        public decimal? retail_net_price { get; set; }
        public decimal? retail_price { get; set; }
        public decimal? retail_tax { get; set; }
        public decimal? retail_tax_rate { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? send_amt { get; set; }
        public decimal? send_qty { get; set; }
        public string sheet_type { get; set; }
        public string shelf_loc { get; set; }
        public string status { get; set; }
        public decimal? store_cost { get; set; }
        public string tax_no { get; set; }
        public decimal? total_qty { get; set; }
        public string trans_no { get; set; }
        public string unit { get; set; }
        public decimal? untaxed_income { get; set; }
        public DateTime? valid_date { get; set; }
        public decimal? valid_days { get; set; }
        public decimal? valid_price { get; set; }
        public string vat_no { get; set; }
        public decimal? wm_amt { get; set; }
        public decimal? wm_cost { get; set; }
        public decimal? wm_net_amt { get; set; }
        public decimal? wm_net_cost { get; set; }
        public decimal? wm_net_price { get; set; }
        public decimal? wm_price { get; set; }
        public decimal? wm_tax_rate { get; set; }
    }
    /// <summary>
    /// MMOrderDTO declares no members, unlike the SO, RI and SS order types, which each carry
    /// sheet_no and sheet_amt.
    /// </summary>
    public class MMOrderDTO { }
    /// <summary>
    /// MMItemDTO is a small subset of the item members the other item types declare: it has no
    /// box_conn_qty, com_price, orgi_price, total_qty or vip_price.
    /// </summary>
    public class MMItemDTO : BaseItemDTO
    {
        public decimal? base_price { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsname { get; set; }
        public string item_clsno { get; set; }
        public string main_supcust { get; set; }
        public int? not_sale_days { get; set; }
        public int? package_ratio { get; set; }
        public string product_area { get; set; }
        public decimal? sale_price { get; set; }
    }
}
