/*
 * Maps a guide class by guide_cls_no to its name, memo and an optional return_rate.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_travel_guide_cls
    {
        [Key]
        public string guide_cls_no { get; set; }
        public string guide_cls_name { get; set; }
        public string memo { get; set; }
        public decimal? return_rate { get; set; }
    }
}
