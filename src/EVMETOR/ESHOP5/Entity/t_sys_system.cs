/*
 * Maps one row per sys_var_id to its name and value, all stored as text.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_system
    {
        [Key]
        public string sys_var_id { get; set; }
        public string is_changed { get; set; }
        public string sys_var_name { get; set; }
        public string sys_var_value { get; set; }
        public string sys_ver_flag { get; set; }
    }
}
