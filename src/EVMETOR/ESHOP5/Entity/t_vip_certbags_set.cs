/*
 * Maps one row per certbags_id with a name, a nullable price, memo, status, oper_id and oper_date.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_certbags_set
    {
        [Key]
        public string certbags_id { get; set; }
        public string certbags_name { get; set; }
        public decimal? certbags_price { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string status { get; set; }
    }
}
