/*
 * One row per item_clsno, the key; t_bd_item_info, t_bd_appitem_info and t_bd_branchcls_sku carry
 * item_clsno columns too.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_item_cls
    {
        [Key]
        public string item_clsno { get; set; }
        public string cls_name { get; set; }
        public string cls_no { get; set; }
        public string cls_parent { get; set; }
        public string item_clsname { get; set; }
        public string item_flag { get; set; }
    }
}
