/*
 * Holds baby_name, baby_sex and baby_birthday for a card_id, with at most one row per card.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_info_spec_mombaby
    {
        [Key]
        public string card_id { get; set; }
        public string baby_name { get; set; }
        public string baby_sex { get; set; }
        public DateTime? baby_birthday { get; set; }
    }
}
