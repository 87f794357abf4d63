/*
 * Maps a province_no key to its province_name.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_province_info
    {
        [Key]
        public string province_no { get; set; }
        public string province_name { get; set; }
    }
}
