/*
 * Stores price values for an item_no under a supcust_no at a Branch_no; the three together form
 * the key in that order, so one row exists per supcust, item and branch.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_supcust_item
    {
        [Key, Column(Order = 0)]
        public string supcust_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        [Key, Column(Order = 2)]
        public string Branch_no { get; set; }
        /// <summary>
        /// All four prices are nullable, so a missing price stays null rather than 0.
        /// </summary>
        public decimal? appointed_price { get; set; }
        public decimal? bottom_price { get; set; }
        public decimal? last_price { get; set; }
        public string supcust_flag { get; set; }
        public decimal? top_price { get; set; }
    }
}
