/*
 * Holds pre_day and send_num per plan_no, time_guid and cert_code, which form a three-part key in
 * that order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_bs_plan_cert
    {
        [Key, Column(Order = 0)]
        public string plan_no { get; set; }
        /// <summary>
        /// time_guid shares its name with the key of t_vip_bs_plan_time.
        /// </summary>
        [Key, Column(Order = 1)]
        public string time_guid { get; set; }
        [Key, Column(Order = 2)]
        public string cert_code { get; set; }
        public int pre_day { get; set; }
        public decimal? send_num { get; set; }
    }
}
