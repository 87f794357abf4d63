/*
 * Maps one row per menu_id with its code, name, type and open settings.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_menu
    {
        [Key]
        public string menu_id { get; set; }
        public string branch_flag { get; set; }
        /// <summary>
        /// m_order is text while menu_order is a nullable int, so sorting on m_order compares
        /// characters.
        /// </summary>
        public string m_order { get; set; }
        public string menu_code { get; set; }
        public string menu_name { get; set; }
        public int? menu_order { get; set; }
        public string menu_type { get; set; }
        public string open_parameter { get; set; }
        public string open_type { get; set; }
    }
}
