/*
 * One row per setting_no, the key, with its setting_name.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_parameter_setting
    {
        [Key]
        public string setting_no { get; set; }
        public string setting_name { get; set; }
    }
}
