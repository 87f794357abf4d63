/*
 * Records a class_id and cla_week for a technician_no on a cla_date, under a flow_id the database
 * assigns on insert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_technician_cla
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public DateTime? cla_date { get; set; }
        public string cla_week { get; set; }
        public decimal? class_id { get; set; }
        public string technician_no { get; set; }
        /// <summary>
        /// Computed: the database sets time_stamp, and Entity Framework reads it back after saves
        /// instead of writing it.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public byte[] time_stamp { get; set; }
    }
}
