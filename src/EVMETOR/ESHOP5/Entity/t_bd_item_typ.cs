/*
 * One row per typ_code, the key, with its typ_name.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_item_typ
    {
        [Key]
        public string typ_code { get; set; }
        public string typ_name { get; set; }
    }
}
