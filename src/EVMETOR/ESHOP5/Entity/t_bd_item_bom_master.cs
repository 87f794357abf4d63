/*
 * One row per bom_no, the only column it maps.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_item_bom_master
    {
        [Key]
        public string bom_no { get; set; }
    }
}
