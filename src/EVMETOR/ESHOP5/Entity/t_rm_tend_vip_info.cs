/*
 * Maps one row per card_id and item_no pair under a two-part key. Each row holds that pair's date
 * range, limit_qty, real_qty and sale_price.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_tend_vip_info
    {
        [Key, Column(Order = 0)]
        public string card_id { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
        public decimal? limit_qty { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? sale_price { get; set; }
    }
}
