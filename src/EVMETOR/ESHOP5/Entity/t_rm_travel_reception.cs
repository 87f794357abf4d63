/*
 * Maps one reception per reception_no with branch, memo and operator. t_rm_record_sheet carries a
 * field with the same name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_travel_reception
    {
        [Key]
        public string reception_no { get; set; }
        public string branch_no { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
    }
}
