/*
 * Describes a driver by driver_no with branch, company, name, sex, phone, memo and the oper_id and
 * oper_date of its entry.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_travel_driver
    {
        [Key]
        public string driver_no { get; set; }
        public string branch_no { get; set; }
        public string company { get; set; }
        public string driver_name { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string phone { get; set; }
        public string sex { get; set; }
    }
}
