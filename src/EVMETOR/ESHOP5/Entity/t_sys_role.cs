/*
 * Maps a single role_id column, which is also the key.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_role
    {
        [Key]
        public string role_id { get; set; }
    }
}
