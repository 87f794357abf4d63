/*
 * Plain data carriers for lookup lists and a settings record. Each class is only auto-properties,
 * so whatever a caller sets is kept as is: nothing is checked, converted or derived. Most lookup
 * rows share an id/name pair, and some add one field. A few carry customer, supplier, item or
 * sales figures. Unset strings stay null, unset bools false, and unset int or decimal properties
 * 0. The nullable decimals stay null, which is how an unset amount differs from a zero.
 */
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// One flat settings record of many bool switches and string values, with no nesting. Many
    /// names come in groups sharing a stem, such as ckBirthday (bool) with BirthdayMs and
    /// txtBirthday (strings). Nothing here ties a group together, so each property is set and read
    /// on its own.
    /// </summary>
    public class AutoMessSettingDTO
    {
        public string BabyBirthdayMs { get; set; }
        public string BirthdayMs { get; set; }
        public string CardLowerAmountMs { get; set; }
        public string CountRechargeMs { get; set; }
        public string CouponMs { get; set; }
        public string CumulativeIntegralMs { get; set; }
        public string DepositMs { get; set; }
        public string FenxiaoMsg { get; set; }
        public string GiftExchangeMs { get; set; }
        public string Giftime { get; set; }
        public string GoumaiPlusMsg { get; set; }
        public string GountConsumptionMs { get; set; }
        /// <summary>
        /// False unless set, like every bool in this record.
        /// </summary>
        public bool IsSendDetailMessageToDecisionMaker { get; set; }
        public string MarkingSendMs { get; set; }
        public string NewEstablishMs { get; set; }
        public string PickGoodsMs { get; set; }
        public string PulsBirthday { get; set; }
        public string PulsBirthdayMsg { get; set; }
        public string PulsLittleDay { get; set; }
        public string PulsLittleMsg { get; set; }
        public string RechargeMS { get; set; }
        public string RenturnGoodsMs { get; set; }
        public string RevaluationRebateMs { get; set; }
        public string StoreSendSaleManMsg { get; set; }
        public string StoreSendVipMsg { get; set; }
        public string StoredcmMs { get; set; }
        public string SurplusIntegralMs { get; set; }
        /// <summary>
        /// Held as a string, so no time format is enforced here.
        /// </summary>
        public string TodaysendTime { get; set; }
        public string UpgradeMs { get; set; }
        public string VipItemInstructionsMs { get; set; }
        public string VipPayMs { get; set; }
        public string VipStoredExpireWarnMs { get; set; }
        public string VipUseDayMs { get; set; }
        public string VipintegralrewardMsg { get; set; }
        public string VipjicitcMsg { get; set; }
        public string VoucherDayMs { get; set; }
        public string WeixinVer { get; set; }
        public string allsalehh { get; set; }
        /// <summary>
        /// Also a string. Any text is accepted, including an empty one.
        /// </summary>
        public string auto_time { get; set; }
        public string cancelyuyueMsg { get; set; }
        public bool cbcancelyuye { get; set; }
        public bool cbvipbirthday_save { get; set; }
        public bool cbxFenxiao { get; set; }
        public bool cbxMarkingSend { get; set; }
        public bool cbxStoreSendSaleManMsg { get; set; }
        public bool cbxStoreSendVip { get; set; }
        public bool cbxStoreSendVipMsg { get; set; }
        public bool cbxStoreSendVipProMsg { get; set; }
        public bool cbxVipItemInstructions { get; set; }
        public bool cbxVipSale { get; set; }
        public bool cbxVipUseDay { get; set; }
        public bool cbxeveryday { get; set; }
        public bool cbyuye1 { get; set; }
        public bool ckBabyBirthday { get; set; }
        public bool ckBirthday { get; set; }
        public bool ckCardLowerAmount { get; set; }
        public bool ckCountRecharge { get; set; }
        public bool ckCoupon { get; set; }
        public bool ckCumulativeIntegral { get; set; }
        public bool ckDeposit { get; set; }
        public bool ckGiftExchange { get; set; }
        public bool ckGoumaiPlus { get; set; }
        public bool ckGountConsumption { get; set; }
        public bool ckNewEstablish { get; set; }
        public bool ckPickGoods { get; set; }
        public bool ckPulsBirthday { get; set; }
        public bool ckPulsLittle { get; set; }
        public bool ckRecharge { get; set; }
        public bool ckRenturnGoods { get; set; }
        public bool ckRevaluationRebate { get; set; }
        public bool ckStoredcm { get; set; }
        public bool ckSurplusIntegral { get; set; }
        public bool ckUpgrade { get; set; }
        public bool ckVipPay { get; set; }
        public bool ckVipStoredExpireWarn { get; set; }
        public bool ckVipintegralreward { get; set; }
        public bool ckVipjicitc { get; set; }
        public bool ckVoucherDay { get; set; }
        public bool ckbDesFlag { get; set; }
        public bool ckxxCoupon { get; set; }
        public bool clearmsg_save { get; set; }
        public string daymsg { get; set; }
        public string dayvipbirthday_save { get; set; }
        public string link_net_id { get; set; }
        public string link_net_messname { get; set; }
        public string link_net_pass { get; set; }
        public string link_net_ref { get; set; }
        public string link_net_user { get; set; }
        public string mess_supplier { get; set; }
        /// <summary>
        /// A bool, while onlySendWx below is a string. Despite the similar names, the two are read
        /// and compared differently.
        /// </summary>
        public bool onlySendMsg { get; set; }
        public string onlySendWx { get; set; }
        public string saleSMS_sendbgTitem { get; set; }
        public string saleSMS_sendedTitem { get; set; }
        public string send_type { get; set; }
        public string txtBabyBirthday { get; set; }
        public string txtBirthday { get; set; }
        public string txtCardLowerAmount { get; set; }
        public string txtCumulativeIntegral { get; set; }
        public string txtGountConsumption { get; set; }
        public string txtMoblie { get; set; }
        public string txtSurplusIntegral { get; set; }
        public string txtVipPay { get; set; }
        public string txtVipStoredExpireWarn { get; set; }
        public string txtVipUseDay { get; set; }
        public string txtVoucherDay { get; set; }
        public string txtdtpTime { get; set; }
        /// <summary>
        /// Begin and end are separate strings. Nothing here parses them or keeps the begin before
        /// the end.
        /// </summary>
        public string vipCareSendBeginTime { get; set; }
        public string vipCareSendEndTime { get; set; }
        public string xxCouponMsg { get; set; }
        public string yuyMsg { get; set; }
    }
    /// <summary>
    /// The bare code-and-name row. The other id/name classes in this file have the same two
    /// properties but are separate types, so one cannot be assigned to another. A value must be
    /// copied field by field.
    /// </summary>
    public class BaseCodeDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
    public class BranchCostDTO
    {
        public string dfgdfg { get; set; }
        public string fee_code { get; set; }
        public string remark { get; set; }
    }
    public class BranchHisDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// CommonAppService's list Convert fills one of these per t_bd_branch_type row. It loads the
    /// rows with ToList before converting each one.
    /// </summary>
    public class BranchTypeDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// price is nullable and stays null when not set.
    /// </summary>
    public class CertBagDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public decimal? price { get; set; }
    }
    public class CustomerAreaDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// sub_amt is a non-nullable decimal and reads 0 when not set.
    /// </summary>
    public class CustomerCostDTO
    {
        public string charge_name { get; set; }
        public string charge_no { get; set; }
        public string remark { get; set; }
        public decimal sub_amt { get; set; }
    }
    /// <summary>
    /// Mixes value kinds. check_out_date and check_out_day are plain ints and read 0 when unset, so
    /// an unset value cannot be told apart from a real 0. The amounts, discount and points are
    /// nullable and stay null when unset. is_cust is false unless set.
    /// </summary>
    public class CustomerDTO
    {
        public decimal? balance_amt { get; set; }
        public int check_out_date { get; set; }
        public int check_out_day { get; set; }
        public string check_out_flag { get; set; }
        public decimal? credit_amt { get; set; }
        public decimal? discount { get; set; }
        public string id { get; set; }
        public string id_card_no { get; set; }
        public bool is_cust { get; set; }
        public string name { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string pay_flag { get; set; }
        public decimal? point { get; set; }
        public decimal? point_qty { get; set; }
        public string tel { get; set; }
        public decimal? total_cash { get; set; }
        public decimal? total_gift_cash { get; set; }
        public string vip_card_id { get; set; }
        public string vip_card_no { get; set; }
    }
    public class DeductTypeDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public string waytype { get; set; }
    }
    public class DeliveryStaffDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// Unlike the id/name rows, this class names its fields itemClsNo and itemClsName, so it cannot
    /// stand in for them.
    /// </summary>
    public class ItemClsDTO
    {
        public string itemClsName { get; set; }
        public string itemClsNo { get; set; }
    }
    public class ItemParamDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
    public class ItemPlaceDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// pid is a plain string beside id and name. Nothing here links it to any other row's id.
    /// </summary>
    public class ItemScaleDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public string pid { get; set; }
    }
    public class ItemSnDTO
    {
        public string id { get; set; }
        public string item_name { get; set; }
        public string item_no { get; set; }
    }
    /// <summary>
    /// CommonAppService builds these from t_bd_supcust_info rows in two converter steps,
    /// Convert(Convert(s)). The inner step's result goes to the overload that returns this type.
    /// </summary>
    public class ItemSupplyDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public string oper_id { get; set; }
    }
    /// <summary>
    /// Every price, tax, spec and valid_days is a nullable decimal, and package_ratio is a nullable
    /// int. An item with no value keeps null instead of 0.
    /// </summary>
    public class MItemDTO
    {
        public string item_brand { get; set; }
        public string item_clsno { get; set; }
        public string item_name { get; set; }
        public string item_no { get; set; }
        public string item_rem { get; set; }
        public string item_size { get; set; }
        public string item_subname { get; set; }
        public string item_subno { get; set; }
        public string item_supcust { get; set; }
        public string measure_flag { get; set; }
        public int? package_ratio { get; set; }
        public decimal? price { get; set; }
        public string product_area { get; set; }
        public decimal? purchase_spec { get; set; }
        public decimal? purchase_tax { get; set; }
        public decimal? sale_price { get; set; }
        public string stock_type { get; set; }
        public decimal? valid_days { get; set; }
        public decimal? vip_price { get; set; }
    }
    /// <summary>
    /// Three quantities are non-nullable, but deliver_qty is nullable. C# lifts arithmetic on
    /// nullables, so stock_qty 5 plus an unset deliver_qty gives null, not 5, unless the caller
    /// writes deliver_qty ?? 0.
    /// </summary>
    public class MSaleInfoDTO
    {
        public decimal avgsale_qty { get; set; }
        public decimal? deliver_qty { get; set; }
        public decimal sale_qyt { get; set; }
        public decimal stock_qty { get; set; }
    }
    /// <summary>
    /// id is an int here, not a string as in most rows of this file.
    /// </summary>
    public class MessCommUsedDTO
    {
        public int id { get; set; }
        public string mess_content { get; set; }
        public string mess_title { get; set; }
        public string mess_type { get; set; }
    }
    public class OperDTO
    {
        public string id { get; set; }
        public string mobile { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// isPaidIn is false unless set.
    /// </summary>
    public class PaymentTypeDTO
    {
        public string id { get; set; }
        public bool isPaidIn { get; set; }
        public string name { get; set; }
    }
    public class PlaceInfoDTO
    {
        public string place_name { get; set; }
        public string place_no { get; set; }
    }
    public class PriceTypeDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
    public class SaleManDTO
    {
        public string branch_no { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string status_text { get; set; }
    }
    /// <summary>
    /// port is a plain int and reads 0 when unset. No range is checked, so any int, negative
    /// included, is kept.
    /// </summary>
    public class ScaleDTO
    {
        public string bartype { get; set; }
        public string branch_no { get; set; }
        public string ip_addr { get; set; }
        public int port { get; set; }
        public string scale_code { get; set; }
        public string scale_name { get; set; }
    }
    public class SupplyAreaDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
    public class SupplyCustomerDTO
    {
        public string flag { get; set; }
        public string id { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// Supplier row. check_out_date and check_out_day read 0 when unset, while sup_rate and
    /// backup_amt stay null.
    /// </summary>
    public class SupplyDTO
    {
        public decimal? backup_amt { get; set; }
        public string branch_grant { get; set; }
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public int check_out_date { get; set; }
        public int check_out_day { get; set; }
        public string check_out_flag { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string pay_flag { get; set; }
        public string pay_way { get; set; }
        public string sale_way { get; set; }
        public string sale_way_name { get; set; }
        public string sup_acct_back { get; set; }
        public string sup_acct_no { get; set; }
        public string sup_addr { get; set; }
        public string sup_fax { get; set; }
        public decimal? sup_rate { get; set; }
        public string sup_tax_no { get; set; }
        public string sup_tel { get; set; }
    }
    public class TechnicianGradeDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// card_no is held apart from id, so a caller reads the one it needs.
    /// </summary>
    public class VipInfoDTO
    {
        public string card_no { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string tel { get; set; }
    }
    public class VipLabelDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
    public class VisitSubjectDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
