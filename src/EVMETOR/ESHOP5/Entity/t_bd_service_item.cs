/*
 * Maps an item_no key to its item_unit text.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_service_item
    {
        [Key]
        public string item_no { get; set; }
        public string item_unit { get; set; }
    }
}
