/*
 * Maps one row per plus_no with prices, a consumption limit, a return rate and validity days.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_plus
    {
        [Key]
        public string plus_no { get; set; }
        public string demo_flag { get; set; }
        public string dpfm_type { get; set; }
        /// <summary>
        /// flow_id here is a plain non-nullable decimal, neither a key nor generated, so the caller
        /// must set it.
        /// </summary>
        public decimal flow_id { get; set; }
        public decimal limit_consume { get; set; }
        public string memo { get; set; }
        public string plus_name { get; set; }
        public decimal? return_rate { get; set; }
        public decimal sale_price { get; set; }
        public decimal? source_price { get; set; }
        public string stop_flag { get; set; }
        /// <summary>
        /// valid_days is a non-nullable int, so an unset value is 0.
        /// </summary>
        public int valid_days { get; set; }
        public string vip_type { get; set; }
    }
}
