/*
 * Holds, for a technician_no, one nullable int per day of the week, under a flow_id the database
 * assigns on insert.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_technician_classes
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string technician_no { get; set; }
        /// <summary>
        /// A null day is distinct from 0; the seven columns are declared in alphabetical order, not
        /// weekday order.
        /// </summary>
        public int? we_fri { get; set; }
        public int? we_mon { get; set; }
        public int? we_sat { get; set; }
        public int? we_sun { get; set; }
        public int? we_thur { get; set; }
        public int? we_tues { get; set; }
        public int? we_wed { get; set; }
    }
}
