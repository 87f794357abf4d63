/*
 * Row keyed by the pair flow_no, card_id in Column order. sale_amount is a non-nullable int, so a
 * NULL in that column cannot be loaded.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_wx_lottery_draw_info_temp
    {
        [Key, Column(Order = 0)]
        public string flow_no { get; set; }
        [Key, Column(Order = 1)]
        public string card_id { get; set; }
        public DateTime? oper_date { get; set; }
        public int sale_amount { get; set; }
    }
}
