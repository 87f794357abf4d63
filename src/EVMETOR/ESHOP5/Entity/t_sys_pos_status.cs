/*
 * Maps a single pos_id column, which is also the key.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_pos_status
    {
        [Key]
        public string pos_id { get; set; }
    }
}
