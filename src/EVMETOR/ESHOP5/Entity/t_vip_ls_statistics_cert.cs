/*
 * Pairs plan_no with cert_code as the whole two-part key, so each pair is stored once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_ls_statistics_cert
    {
        [Key, Column(Order = 0)]
        public string plan_no { get; set; }
        [Key, Column(Order = 1)]
        public string cert_code { get; set; }
    }
}
