/*
 * Maps one row per type_id to text descriptors and a nullable discount, which reads as null, not
 * zero, when no discount is stored.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_type
    {
        [Key]
        public string type_id { get; set; }
        public string branch_clsno { get; set; }
        public decimal? discount { get; set; }
        public string memo { get; set; }
        public string replenish { get; set; }
        public string type_code { get; set; }
        public string type_name { get; set; }
        public string vip_typ_code { get; set; }
        public string vip_typ_name { get; set; }
    }
}
