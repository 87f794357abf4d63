/*
 * Maps a group_id key to its group_name.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_service_group
    {
        [Key]
        public string group_id { get; set; }
        public string group_name { get; set; }
    }
}
