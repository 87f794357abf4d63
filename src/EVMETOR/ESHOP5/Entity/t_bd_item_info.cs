/*
 * One row per item_no, the sole key. Prices, taxes and quantities are mostly nullable decimals and
 * read as null rather than zero when the column is empty. price alone is a non-nullable decimal,
 * so a NULL there cannot be read into it. Flags, codes and box_conn_qty are strings, so their
 * values are whatever text the row holds.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_item_info
    {
        /// <summary>
        /// The same name is the first key part of t_bd_appitem_info, t_bd_item_barcode and
        /// t_bd_item_bom_detail's second part, and t_bd_item_self keys on it with branch_no.
        /// </summary>
        [Key]
        public string item_no { get; set; }
        public decimal? base_price { get; set; }
        public string box_conn_qty { get; set; }
        public string branch_price { get; set; }
        public string combine_sta { get; set; }
        public string day_clean { get; set; }
        public string direct { get; set; }
        /// <summary>
        /// Unlike the other flag columns, this one is a nullable int rather than a string.
        /// </summary>
        public int? is_check_quality_user { get; set; }
        public string item_age { get; set; }
        public string item_brand { get; set; }
        public string item_class { get; set; }
        public string item_clsno { get; set; }
        public string item_name { get; set; }
        public int? item_order { get; set; }
        public string item_rem { get; set; }
        public string item_size { get; set; }
        public string item_stock { get; set; }
        public string item_subname { get; set; }
        public string item_subno { get; set; }
        public string item_sup_flag { get; set; }
        public string item_supcust { get; set; }
        public string main_supcust { get; set; }
        public string measure_flag { get; set; }
        public int? package_ratio { get; set; }
        /// <summary>
        /// Non-nullable, unlike the other prices here: a new row stores 0 unless it is set.
        /// </summary>
        public decimal price { get; set; }
        public string product_area { get; set; }
        public decimal? purchase_spec { get; set; }
        public decimal? purchase_tax { get; set; }
        public string rights_flag { get; set; }
        public string sale_flag { get; set; }
        public decimal? sale_min_price { get; set; }
        public decimal? sale_price { get; set; }
        public string status { get; set; }
        public string stock_type { get; set; }
        public string try_flag { get; set; }
        public string unit_no { get; set; }
        public decimal? valid_days { get; set; }
        public decimal? vip_price { get; set; }
        /// <summary>
        /// pro_code1 to pro_code9 are nine separate string columns, each mapped on its own.
        /// </summary>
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
        /// vip_price2 to vip_price5 and base_price1 to base_price8 are nullable, like vip_price and
        /// base_price.
        /// </summary>
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
        public decimal? base_price1 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? base_price5 { get; set; }
        public decimal? base_price6 { get; set; }
        public decimal? base_price7 { get; set; }
        public decimal? base_price8 { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? shipment_spec { get; set; }
        public decimal? sale_tax { get; set; }
        public int? not_sale_days { get; set; }
        /// <summary>
        /// Nullable, so an item without a build_date reads as null.
        /// </summary>
        public System.DateTime? build_date { get; set; }
    }
}
