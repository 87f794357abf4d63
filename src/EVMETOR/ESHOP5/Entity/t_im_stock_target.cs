/*
 * Assigns one place_no per item per branch. It is keyed by branch_no then item_no, so an item
 * cannot have two places at one branch.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_stock_target
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public string place_no { get; set; }
    }
}
