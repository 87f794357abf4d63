/*
 * Maps one row per package_no. consum_amt and sale_amt are non-nullable decimals, so unset values
 * read as 0 rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_packageinfo
    {
        [Key]
        public string package_no { get; set; }
        public string approve_flag { get; set; }
        public string branch_no { get; set; }
        public decimal consum_amt { get; set; }
        public string memo { get; set; }
        public string pack_way { get; set; }
        public string package_id { get; set; }
        public string package_name { get; set; }
        public decimal sale_amt { get; set; }
        public string stop_flag { get; set; }
    }
}
