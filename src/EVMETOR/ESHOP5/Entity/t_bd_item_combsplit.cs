/*
 * One row per comb_item_no and item_no pair, in that key order, with a nullable item_qty.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_item_combsplit
    {
        [Key, Column(Order = 0)]
        public string comb_item_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public decimal? item_qty { get; set; }
    }
}
