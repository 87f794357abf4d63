/*
 * Maps a type_id to each branch_no. branch_no, not type_id, is the key, so a branch holds one
 * type_id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_init_member_type
    {
        public string type_id { get; set; }
        [Key]
        public string branch_no { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
    }
}
