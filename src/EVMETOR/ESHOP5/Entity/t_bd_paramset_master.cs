/*
 * Holds a row keyed by a pro_id that the database assigns on insert; creationtime is not nullable,
 * so if never set it is written as DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_paramset_master
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int pro_id { get; set; }
        public DateTime creationtime { get; set; }
        public string flag { get; set; }
        public string pro_type { get; set; }
        public string setting_no { get; set; }
    }
}
