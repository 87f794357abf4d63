/*
 * Maps a sale_typ_code key to its name and an app_range text value.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_sale_typ
    {
        [Key]
        public string sale_typ_code { get; set; }
        public string app_range { get; set; }
        public string sale_typ_name { get; set; }
    }
}
