/*
 * Places item_no values in a group; group_id is a decimal to match t_bd_tv_show_group, and each
 * group and item pair appears once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_tv_show_item
    {
        [Key, Column(Order = 0)]
        public decimal group_id { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
    }
}
