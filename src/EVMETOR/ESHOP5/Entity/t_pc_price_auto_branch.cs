/*
 * Pairs a sheet_no with a branch_no. The two-part key allows each pair once, while one sheet_no
 * may pair with many branches.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_pc_price_auto_branch
    {
        [Key, Column(Order = 0)]
        public string sheet_no { get; set; }
        [Key, Column(Order = 1)]
        public string branch_no { get; set; }
    }
}
