/*
 * Maps one row per mac_addr with oper_id, computer_name, and create and update times.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_mac
    {
        [Key]
        public string mac_addr { get; set; }
        /// <summary>
        /// approval_flag is a non-nullable int, so a new instance starts at 0.
        /// </summary>
        public int approval_flag { get; set; }
        public string computer_name { get; set; }
        public DateTime? create_time { get; set; }
        public DateTime? last_update_time { get; set; }
        public string oper_id { get; set; }
        public string remark { get; set; }
    }
}
