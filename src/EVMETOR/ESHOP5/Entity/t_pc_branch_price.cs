/*
 * Holds the prices of each item at each branch, keyed by branch_no then item_no, with price_type,
 * sale_flag, supcust_no and sup_rate. It carries price, sale_price and scheme_price, the vip
 * columns and the base columns, all nullable, so each price can be absent on its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_pc_branch_price
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public decimal? price { get; set; }
        public string price_type { get; set; }
        public string sale_flag { get; set; }
        public string supcust_no { get; set; }
        public decimal? base_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? vip_price { get; set; }
        /// <summary>
        /// The vip columns are vip_price, then vip_price2 to vip_price5; there is no vip_price1.
        /// </summary>
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
        /// <summary>
        /// With base_price these make nine base columns, base_price and base_price1 to base_price8.
        /// </summary>
        public decimal? base_price1 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? base_price5 { get; set; }
        public decimal? base_price6 { get; set; }
        public decimal? base_price7 { get; set; }
        public decimal? base_price8 { get; set; }
        public decimal? sup_rate { get; set; }
    }
}
