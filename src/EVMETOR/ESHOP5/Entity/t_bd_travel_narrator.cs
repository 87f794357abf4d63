/*
 * Describes a narrator by narrator_no with branch, company, name, sex, phone, memo and the oper_id
 * and oper_date of its entry.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_travel_narrator
    {
        [Key]
        public string narrator_no { get; set; }
        public string branch_no { get; set; }
        public string company { get; set; }
        public string memo { get; set; }
        public string narrator_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string phone { get; set; }
        public string sex { get; set; }
    }
}
