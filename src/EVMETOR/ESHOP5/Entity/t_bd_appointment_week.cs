/*
 * One row per time_no and week_no pair, in that key order; neither is generated, and week_val is
 * plain text.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_appointment_week
    {
        [Key, Column(Order = 0)]
        public decimal time_no { get; set; }
        [Key, Column(Order = 1)]
        public decimal week_no { get; set; }
        public string week_val { get; set; }
    }
}
