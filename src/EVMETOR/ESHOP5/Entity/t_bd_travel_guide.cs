/*
 * Describes a guide by guide_no with branch, class code, phone, sex, bank details, pay_way, memo,
 * operator data and an optional sale_discount.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_travel_guide
    {
        [Key]
        public string guide_no { get; set; }
        public string bank_address { get; set; }
        public string bank_cardno { get; set; }
        public string bank_name { get; set; }
        public string branch_no { get; set; }
        /// <summary>
        /// guide_cls_no is text, like the key of t_bd_travel_guide_cls.
        /// </summary>
        public string guide_cls_no { get; set; }
        public string guide_name { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string pay_way { get; set; }
        public string phone { get; set; }
        public decimal? sale_discount { get; set; }
        public string sex { get; set; }
    }
}
