/*
 * Maps sale flow lines keyed by flow_no and flow_id together, each naming a card_id and an
 * item_no.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_saleflow
    {
        [Key, Column(Order = 0)]
        public string flow_no { get; set; }
        [Key, Column(Order = 1)]
        public decimal flow_id { get; set; }
        public string card_id { get; set; }
        public string item_no { get; set; }
    }
}
