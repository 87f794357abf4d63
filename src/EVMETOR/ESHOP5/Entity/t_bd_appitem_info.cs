/*
 * One row per item_no and app_branch_no pair, so the same item_no can appear once for each
 * app_branch_no, each with its own prices, flags and names. The columns largely repeat those of
 * t_bd_item_info, but here every price, tax and date is nullable. Column(Order) sets the key
 * order, item_no then app_branch_no, and Find takes its arguments in that order.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_appitem_info
    {
        /// <summary>
        /// First key part; it has the same name as t_bd_item_info's single-column key.
        /// </summary>
        [Key, Column(Order = 0)]
        public string item_no { get; set; }
        [Key, Column(Order = 1)]
        public string app_branch_no { get; set; }
        /// <summary>
        /// Flag and status columns such as approve_flag, change_price and display_flag are strings,
        /// not bool, so each value is whatever text the row holds.
        /// </summary>
        public string approve_flag { get; set; }
        public decimal? base_price { get; set; }
        public DateTime? build_date { get; set; }
        public string change_price { get; set; }
        public string combine_sta { get; set; }
        public string display_flag { get; set; }
        public string en_dis { get; set; }
        public string en_gift { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_clsno { get; set; }
        public string item_name { get; set; }
        public string item_picture { get; set; }
        public string item_rem { get; set; }
        public string item_size { get; set; }
        public string item_stock { get; set; }
        public string item_subname { get; set; }
        public string item_subno { get; set; }
        public string item_sup_flag { get; set; }
        public string item_supcust { get; set; }
        public string main_supcust { get; set; }
        public string measure_flag { get; set; }
        public string oper_id { get; set; }
        public int? po_cycle { get; set; }
        /// <summary>
        /// price, sale_price, vip_price and vip_price2 to vip_price5 are nullable decimals: an
        /// empty column reads as null, not zero, so a sum over them needs a default.
        /// </summary>
        public decimal? price { get; set; }
        public string product_area { get; set; }
        public decimal? purchase_spec { get; set; }
        public decimal? purchase_tax { get; set; }
        public string sale_flag { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_tax { get; set; }
        public decimal? scheme_price { get; set; }
        public string status { get; set; }
        public decimal? sup_ly_rate { get; set; }
        public string unit_no { get; set; }
        public string vip_acc_flag { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
    }
}
