/*
 * Row keyed by awardorder_id then item_no, so each item_no appears once per awardorder_id; shopid
 * is optional.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_wx_relevance_info
    {
        [Key, Column(Order = 0)]
        public long awardorder_id { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public string shopid { get; set; }
    }
}
