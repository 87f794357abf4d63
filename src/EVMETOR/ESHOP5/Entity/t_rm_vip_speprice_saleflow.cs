/*
 * Maps sale records under a three-part key of flow_no, sheet_no and item_no, each with a card,
 * quantity and sale date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_speprice_saleflow
    {
        [Key, Column(Order = 0)]
        public string flow_no { get; set; }
        [Key, Column(Order = 1)]
        public string sheet_no { get; set; }
        [Key, Column(Order = 2)]
        public string item_no { get; set; }
        public string card_id { get; set; }
        public decimal? qty { get; set; }
        public DateTime? sale_date { get; set; }
    }
}
