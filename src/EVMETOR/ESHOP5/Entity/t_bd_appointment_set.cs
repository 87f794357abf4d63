/*
 * app_interval, app_qty and better_arrive are non-nullable ints, so a NULL in those columns cannot
 * be read into them.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_appointment_set
    {
        /// <summary>
        /// As an identity, flow_id is assigned by the database on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public int app_interval { get; set; }
        public int app_qty { get; set; }
        public string auto_confirm { get; set; }
        public int better_arrive { get; set; }
        public string branch_no { get; set; }
    }
}
