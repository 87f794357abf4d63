/*
 * Describes a scale by scale_code with its branch, ip_addr and port, bartype, status and optional
 * operation time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_scale_info
    {
        [Key]
        public string scale_code { get; set; }
        public string bartype { get; set; }
        public string branch_no { get; set; }
        public string ip_addr { get; set; }
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// port is not nullable, so an unset port is saved as 0.
        /// </summary>
        public int port { get; set; }
        public string scale_name { get; set; }
        public string status { get; set; }
    }
}
