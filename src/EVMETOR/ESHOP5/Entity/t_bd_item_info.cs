using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_item_info
    {
        [Key]
        public string item_no { get; set; }
        public decimal? base_price { get; set; }
        public string box_conn_qty { get; set; }
        public string branch_price { get; set; }
        public string combine_sta { get; set; }
        public string day_clean { get; set; }
        public string direct { get; set; }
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
        public decimal? package_ratio { get; set; }
        public decimal price { get; set; }
        public string product_area { get; set; }
        public int? purchase_spec { get; set; }
        public decimal? purchase_tax { get; set; }
        public string rights_flag { get; set; }
        public string sale_flag { get; set; }
        public decimal? sale_min_price { get; set; }
        public decimal? sale_price { get; set; }
        public string status { get; set; }
        public string stock_type { get; set; }
        public string try_flag { get; set; }
        public string unit_no { get; set; }
        public int? valid_days { get; set; }
        public decimal? vip_price { get; set; }
    }
}
