/*
 * Holds one flat record of item data for a report: identifiers and names, unit and size, a large
 * set of nullable prices and rates, classification, brand and supplier references, flag and code
 * strings, audit names and dates, and cost figures. It derives from BaseReportDTO and adds only
 * private fields with pass-through properties, so it carries values without checking or computing
 * anything. The two audit dates are the only members with a JSON converter attribute, which makes
 * Newtonsoft.Json use EvmetorDateTimeConverter when it reads or writes them.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Every setter stores its value as given, so a caller may leave a field null, put an empty
    /// string in a code field or set a negative price, and anything reading these values must
    /// handle each of those cases itself.
    /// </summary>
    public class PeiFangYCJCDTO : BaseReportDTO
    {
        /// <summary>
        /// Backing fields are private and reached only through the properties below, so a value
        /// added here is carried only once a matching property exposes it.
        /// </summary>
        private string _item_no;
        private string _item_subno;
        private string _item_name;
        private string _unit_no;
        private string _item_size;
        /// <summary>
        /// Numeric values are decimal? rather than decimal, so a missing value stays null and is
        /// not confused with zero; arithmetic on two of them gives null if either side is null.
        /// </summary>
        private decimal? _purchase_spec;
        /// <summary>
        /// Flags such as this one are kept as strings, not bool, so whatever text the source holds
        /// passes through unchanged and no set of allowed values is enforced here.
        /// </summary>
        private string _measure_flag;
        private decimal? _return_rate;
        private decimal? _return_rate_p;
        /// <summary>
        /// All price fields share the same nullable decimal type and apply no rounding or scale of
        /// their own.
        /// </summary>
        private decimal? _price;
        private decimal? _scheme_price;
        private decimal? _sale_min_price;
        private decimal? _sale_price;
        private decimal? _base_price;
        private decimal? _vip_price;
        /// <summary>
        /// vip_price2 to vip_price5 follow vip_price as numbered variants, five in all counting the
        /// unnumbered one.
        /// </summary>
        private decimal? _vip_price2;
        private decimal? _vip_price3;
        private decimal? _vip_price4;
        private decimal? _vip_price5;
        /// <summary>
        /// base_price1 to base_price8 are a separate numbered set from the unnumbered base_price,
        /// eight in all; nothing here links them to base_price or to each other.
        /// </summary>
        private decimal? _base_price1;
        private decimal? _base_price2;
        private decimal? _base_price3;
        private decimal? _base_price4;
        private decimal? _base_price5;
        private decimal? _base_price6;
        private decimal? _base_price7;
        private decimal? _base_price8;
        private string _item_rem;
        private string _item_subname;
        private string _item_clsno;
        private string _item_clsname;
        private string _item_brand;
        private string _item_brandname;
        private string _supcust_no;
        private string _supcust_name;
        private string _product_area;
        private string _item_sup_flag;
        private string _sale_flag;
        private string _combine_sta;
        /// <summary>
        /// Tax values are bare decimals; nothing here fixes whether they hold percentages or
        /// fractions, so code reading them must follow the source's convention.
        /// </summary>
        private decimal? _purchase_tax;
        private decimal? _sale_tax;
        private string _vip_acc_flag;
        private decimal? _vip_acc_num;
        private string _item_stock;
        private string _en_gift;
        private string _change_price;
        private string _en_dis;
        private string _branch_price;
        /// <summary>
        /// pro_code1 to pro_code9 are nine free-form strings with no length or format check.
        /// </summary>
        private string _pro_code1;
        private string _pro_code2;
        private string _pro_code3;
        private string _pro_code4;
        private string _pro_code5;
        private string _pro_code6;
        private string _pro_code7;
        private string _pro_code8;
        private string _pro_code9;
        private string _build_man;
        /// <summary>
        /// Audit dates are nullable, so a record without a timestamp is carried as null.
        /// </summary>
        private DateTime? _build_date;
        private string _last_modi_man;
        private DateTime? _modify_date;
        private string _stock_type;
        private decimal? _gross_profit_rate;
        private string _item_englishname;
        private string _item_supcust;
        private decimal? _cost_price;
        private decimal? _last_valid_price;

        /// <summary>
        /// Each property only reads or writes its backing field, so assigning and then reading
        /// returns the same value, and no validation or change notification happens.
        /// </summary>
        public string item_no { get => _item_no; set => _item_no = value; }
        public string item_subno { get => _item_subno; set => _item_subno = value; }
        public string item_name { get => _item_name; set => _item_name = value; }
        public string unit_no { get => _unit_no; set => _unit_no = value; }
        public string item_size { get => _item_size; set => _item_size = value; }
        public decimal? purchase_spec { get => _purchase_spec; set => _purchase_spec = value; }
        public string measure_flag { get => _measure_flag; set => _measure_flag = value; }
        public decimal? return_rate { get => _return_rate; set => _return_rate = value; }
        public decimal? return_rate_p { get => _return_rate_p; set => _return_rate_p = value; }
        public decimal? price { get => _price; set => _price = value; }
        public decimal? scheme_price { get => _scheme_price; set => _scheme_price = value; }
        public decimal? sale_min_price { get => _sale_min_price; set => _sale_min_price = value; }
        public decimal? sale_price { get => _sale_price; set => _sale_price = value; }
        public decimal? base_price { get => _base_price; set => _base_price = value; }
        public decimal? vip_price { get => _vip_price; set => _vip_price = value; }
        public decimal? vip_price2 { get => _vip_price2; set => _vip_price2 = value; }
        public decimal? vip_price3 { get => _vip_price3; set => _vip_price3 = value; }
        public decimal? vip_price4 { get => _vip_price4; set => _vip_price4 = value; }
        public decimal? vip_price5 { get => _vip_price5; set => _vip_price5 = value; }
        public decimal? base_price1 { get => _base_price1; set => _base_price1 = value; }
        public decimal? base_price2 { get => _base_price2; set => _base_price2 = value; }
        public decimal? base_price3 { get => _base_price3; set => _base_price3 = value; }
        public decimal? base_price4 { get => _base_price4; set => _base_price4 = value; }
        public decimal? base_price5 { get => _base_price5; set => _base_price5 = value; }
        public decimal? base_price6 { get => _base_price6; set => _base_price6 = value; }
        public decimal? base_price7 { get => _base_price7; set => _base_price7 = value; }
        public decimal? base_price8 { get => _base_price8; set => _base_price8 = value; }
        public string item_rem { get => _item_rem; set => _item_rem = value; }
        public string item_subname { get => _item_subname; set => _item_subname = value; }
        public string item_clsno { get => _item_clsno; set => _item_clsno = value; }
        public string item_clsname { get => _item_clsname; set => _item_clsname = value; }
        public string item_brand { get => _item_brand; set => _item_brand = value; }
        public string item_brandname { get => _item_brandname; set => _item_brandname = value; }
        public string supcust_no { get => _supcust_no; set => _supcust_no = value; }
        public string supcust_name { get => _supcust_name; set => _supcust_name = value; }
        public string product_area { get => _product_area; set => _product_area = value; }
        public string item_sup_flag { get => _item_sup_flag; set => _item_sup_flag = value; }
        public string sale_flag { get => _sale_flag; set => _sale_flag = value; }
        public string combine_sta { get => _combine_sta; set => _combine_sta = value; }
        public decimal? purchase_tax { get => _purchase_tax; set => _purchase_tax = value; }
        public decimal? sale_tax { get => _sale_tax; set => _sale_tax = value; }
        public string vip_acc_flag { get => _vip_acc_flag; set => _vip_acc_flag = value; }
        public decimal? vip_acc_num { get => _vip_acc_num; set => _vip_acc_num = value; }
        public string item_stock { get => _item_stock; set => _item_stock = value; }
        public string en_gift { get => _en_gift; set => _en_gift = value; }
        public string change_price { get => _change_price; set => _change_price = value; }
        public string en_dis { get => _en_dis; set => _en_dis = value; }
        public string branch_price { get => _branch_price; set => _branch_price = value; }
        public string pro_code1 { get => _pro_code1; set => _pro_code1 = value; }
        public string pro_code2 { get => _pro_code2; set => _pro_code2 = value; }
        public string pro_code3 { get => _pro_code3; set => _pro_code3 = value; }
        public string pro_code4 { get => _pro_code4; set => _pro_code4 = value; }
        public string pro_code5 { get => _pro_code5; set => _pro_code5 = value; }
        public string pro_code6 { get => _pro_code6; set => _pro_code6 = value; }
        public string pro_code7 { get => _pro_code7; set => _pro_code7 = value; }
        public string pro_code8 { get => _pro_code8; set => _pro_code8 = value; }
        public string pro_code9 { get => _pro_code9; set => _pro_code9 = value; }
        public string build_man { get => _build_man; set => _build_man = value; }
        /// <summary>
        /// Newtonsoft.Json uses EvmetorDateTimeConverter for this property in both directions
        /// instead of its default date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? build_date { get => _build_date; set => _build_date = value; }
        public string last_modi_man { get => _last_modi_man; set => _last_modi_man = value; }
        /// <summary>
        /// Same converter as build_date, so both audit dates are read and written the same way.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? modify_date { get => _modify_date; set => _modify_date = value; }
        public string stock_type { get => _stock_type; set => _stock_type = value; }
        /// <summary>
        /// gross_profit_rate is stored, not computed here from price and cost_price, so it can
        /// disagree with them if they change.
        /// </summary>
        public decimal? gross_profit_rate { get => _gross_profit_rate; set => _gross_profit_rate = value; }
        public string item_englishname { get => _item_englishname; set => _item_englishname = value; }
        public string item_supcust { get => _item_supcust; set => _item_supcust = value; }
        /// <summary>
        /// cost_price and last_valid_price sit beside the sale prices with no relation enforced
        /// between them.
        /// </summary>
        public decimal? cost_price { get => _cost_price; set => _cost_price = value; }
        public decimal? last_valid_price { get => _last_valid_price; set => _last_valid_price = value; }
    }
}
