/*
 * One row per branch_clsno, the key; t_bd_branch_info also has a branch_clsno column.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_branch_area
    {
        [Key]
        public string branch_clsno { get; set; }
        public string branch_cls_parent { get; set; }
        public string branch_clsname { get; set; }
    }
}
