/*
 * One row per branch_no and place_no pair, in that key order; parent_place and status are plain
 * strings outside the key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_item_place
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }
        [Key, Column(Order = 1)]
        public string place_no { get; set; }
        public string parent_place { get; set; }
        public string place_name { get; set; }
        public string status { get; set; }
    }
}
