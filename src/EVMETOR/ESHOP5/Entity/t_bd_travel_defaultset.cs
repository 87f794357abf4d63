/*
 * Stores one default_val for each pair of info_type and default_type; the pair is the key, in that
 * order, so a second row for the same pair is a duplicate.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_travel_defaultset
    {
        [Key, Column(Order = 0)]
        public string info_type { get; set; }
        [Key, Column(Order = 1)]
        public string default_type { get; set; }
        public string default_val { get; set; }
    }
}
