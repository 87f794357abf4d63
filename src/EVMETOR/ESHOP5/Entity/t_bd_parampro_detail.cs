/*
 * Ties a pro_id to an item_no, with a rev1 text value; the pair is the composite key, so each pair
 * is stored once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_parampro_detail
    {
        [Key, Column(Order = 0)]
        public int pro_id { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public string rev1 { get; set; }
    }
}
