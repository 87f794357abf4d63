/*
 * time_no is an identity the database assigns on insert; flow_id is a plain column the caller
 * sets, and begin_time and end_time are strings with no format checked.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_appointment_time
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal time_no { get; set; }
        public string begin_time { get; set; }
        public string end_time { get; set; }
        public decimal flow_id { get; set; }
    }
}
