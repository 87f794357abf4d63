/*
 * Describes an agency by agency_no: name, address, contact person and phone, bank details,
 * pay_way, province_no, parent_agency, memo and the oper_id and oper_date of its entry.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_travel_agency
    {
        [Key]
        public string agency_no { get; set; }
        public string address { get; set; }
        /// <summary>
        /// agency_cls_no is text, like the key of t_bd_travel_agency_cls.
        /// </summary>
        public string agency_cls_no { get; set; }
        public string agency_name { get; set; }
        public string bank_address { get; set; }
        public string bank_cardno { get; set; }
        public string bank_name { get; set; }
        public string contact_person { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string parent_agency { get; set; }
        public string pay_way { get; set; }
        public string phone { get; set; }
        /// <summary>
        /// province_no is text, like the key of t_bd_province_info.
        /// </summary>
        public string province_no { get; set; }
    }
}
