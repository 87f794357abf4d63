/*
 * One row per sys_var_id, the key; sys_var_value holds that id's value as text.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class mess_t_sys_system
    {
        [Key]
        public string sys_var_id { get; set; }
        public string sys_var_value { get; set; }
    }
}
