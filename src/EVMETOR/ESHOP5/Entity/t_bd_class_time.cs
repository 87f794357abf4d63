/*
 * flow_id is an identity the database assigns on insert; begin_time and end_time are nullable, so
 * either may be absent.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_class_time
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public DateTime? begin_time { get; set; }
        public DateTime? end_time { get; set; }
    }
}
