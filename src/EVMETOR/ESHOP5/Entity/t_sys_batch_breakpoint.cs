/*
 * Records status rows whose decimal flow_id is generated by the database.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_batch_breakpoint
    {
        /// <summary>
        /// Leave flow_id unset on insert; the database assigns it.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public DateTime? oper_date { get; set; }
        public string status { get; set; }
    }
}
