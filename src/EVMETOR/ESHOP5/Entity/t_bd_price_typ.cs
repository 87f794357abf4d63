/*
 * Maps a price_typ code to its name and a use_flag that defaults to false.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_price_typ
    {
        [Key]
        public string price_typ { get; set; }
        public string price_typ_name { get; set; }
        public bool use_flag { get; set; }
    }
}
