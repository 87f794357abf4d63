/*
 * Lists notdelivery_week strings per plan_id under a two-part key, one row per plan and week
 * value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_notdelivery_week
    {
        [Key, Column(Order = 0)]
        public int plan_id { get; set; }
        [Key, Column(Order = 1)]
        public string notdelivery_week { get; set; }
    }
}
