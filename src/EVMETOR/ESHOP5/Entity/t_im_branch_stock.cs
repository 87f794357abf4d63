/*
 * Holds stock quantity and average cost per item per branch, keyed by branch_no then item_no, so
 * each pair has at most one row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_branch_stock
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? avg_cost { get; set; }
    }
}
