/*
 * Maps a group_id to a group_name; the database does not generate group_id, so it must be set
 * before insert.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_tv_show_group
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public decimal group_id { get; set; }
        public string group_name { get; set; }
    }
}
