/*
 * Holds a nullable cert_num per certbags_id and cert_code, which form a two-part key, so each
 * cert_code appears once per certbags_id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_certbags_set_detail
    {
        [Key, Column(Order = 0)]
        public string certbags_id { get; set; }
        [Key, Column(Order = 1)]
        public string cert_code { get; set; }
        public decimal? cert_num { get; set; }
    }
}
