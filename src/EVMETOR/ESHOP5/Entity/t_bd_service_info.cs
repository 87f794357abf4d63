/*
 * Describes a service by service_id with its branch, group_id, name, picture, status, memo and an
 * optional operation date; group_id is text, like the group_id key of t_bd_service_group.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_service_info
    {
        [Key]
        public string service_id { get; set; }
        public string branch_no { get; set; }
        public string group_id { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string service_name { get; set; }
        public string service_pic { get; set; }
        public string service_status { get; set; }
    }
}
