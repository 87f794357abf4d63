/*
 * Maps an agency class by agency_cls_no to its name, memo, parent_cls_no and an optional
 * return_rate.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_travel_agency_cls
    {
        [Key]
        public string agency_cls_no { get; set; }
        public string agency_cls_name { get; set; }
        public string memo { get; set; }
        public string parent_cls_no { get; set; }
        public decimal? return_rate { get; set; }
    }
}
