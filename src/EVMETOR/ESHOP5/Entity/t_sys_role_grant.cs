/*
 * Holds one grant0 text value per role_id and menu_id, which form a two-part key in that order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_role_grant
    {
        [Key, Column(Order = 0)]
        public string role_id { get; set; }
        [Key, Column(Order = 1)]
        public string menu_id { get; set; }
        public string grant0 { get; set; }
    }
}
