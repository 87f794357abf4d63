/*
 * Maps one sale_price per card_type and item_no pair, and the two fields together form the key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_tend_vip_item_info
    {
        [Key, Column(Order = 0)]
        public string card_type { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public decimal? sale_price { get; set; }
    }
}
