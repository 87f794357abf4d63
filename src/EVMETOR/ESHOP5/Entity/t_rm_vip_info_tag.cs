/*
 * Links card_id to tag_id under a two-part key, so a card can carry many tags, each once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_info_tag
    {
        [Key, Column(Order = 0)]
        public string card_id { get; set; }
        [Key, Column(Order = 1)]
        public string tag_id { get; set; }
    }
}
