/*
 * Keeps one use_num counter per pair of oper_id and menu_id, which together form the key. A new
 * instance starts at 0.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_menu_usual
    {
        [Key, Column(Order = 0)]
        public string oper_id { get; set; }
        [Key, Column(Order = 1)]
        public string menu_id { get; set; }
        public int use_num { get; set; }
    }
}
