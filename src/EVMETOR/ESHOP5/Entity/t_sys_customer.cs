/*
 * Maps a single name column, which is also the key.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_customer
    {
        [Key]
        public string name { get; set; }
    }
}
