/*
 * Maps a row of t_vip_marketing_group_master whose flow_id is an identity column, so the database
 * numbers each inserted row and the value appears on the object only after saving.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_marketing_group_master
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string brief_desc { get; set; }
        public string english_name { get; set; }
        public string group_name { get; set; }
        public string group_type { get; set; }
        public DateTime? modify_date { get; set; }
        public string modify_id { get; set; }
    }
}
