/*
 * One row per type_no, the key that t_bd_base_code rows combine with code_id.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_basecode_type
    {
        [Key]
        public string type_no { get; set; }
        public string type_name { get; set; }
        public string use_flag { get; set; }
    }
}
