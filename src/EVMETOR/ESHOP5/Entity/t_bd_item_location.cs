/*
 * One row per branch_no and location_no pair, in that key order, so location_no values can repeat
 * across branches. The x, y and z location parts and area_no are plain strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_item_location
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }
        [Key, Column(Order = 1)]
        public string location_no { get; set; }
        public string area_no { get; set; }
        public string location_typ { get; set; }
        public string location_x_no { get; set; }
        public string location_y_no { get; set; }
        public string location_z_no { get; set; }
        public string memo { get; set; }
    }
}
