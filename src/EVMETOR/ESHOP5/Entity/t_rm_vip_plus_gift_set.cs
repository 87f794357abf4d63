/*
 * Maps gift settings keyed by a database-generated flow_id. plus_no matches the key name of
 * t_rm_vip_plus.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_plus_gift_set
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public int gift_date { get; set; }
        public string gift_no { get; set; }
        public decimal? gift_qty { get; set; }
        /// <summary>
        /// gift_type and plan_type are enums from the eShopAPI namespace, so changing those enums
        /// changes what this entity reads and writes.
        /// </summary>
        public EVMETOR.ESHOP5.Application.eShopAPI.PlanGiftType gift_type { get; set; }
        public EVMETOR.ESHOP5.Application.eShopAPI.PlusPlanType plan_type { get; set; }
        public string plus_no { get; set; }
    }
}
