/*
 * Maps a single web_id column, which is also the key.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_oper_web
    {
        [Key]
        public string web_id { get; set; }
    }
}
