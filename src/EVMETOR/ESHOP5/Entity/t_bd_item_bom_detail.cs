/*
 * One row per bom_no and item_no pair, in that key order; bom_no is the single key of
 * t_bd_item_bom_master. Quantities, cost_price and loserate are nullable decimals, so a missing
 * value reads as null, not zero.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_item_bom_detail
    {
        [Key, Column(Order = 0)]
        public string bom_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public string branch_no { get; set; }
        public string comb_item_no { get; set; }
        public decimal? cost_price { get; set; }
        public decimal? item_qty { get; set; }
        public decimal? loserate { get; set; }
        public string memo { get; set; }
        public decimal? unit_qty { get; set; }
    }
}
