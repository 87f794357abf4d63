/*
 * Maps a tag_id key to its name, memo and the oper_id and oper_date of its entry.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_vip_tag
    {
        [Key]
        public string tag_id { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string tag_name { get; set; }
    }
}
