/*
 * Records rows of card_id with old_oper_id, new_oper_id, the acting oper_id and oper_date under a
 * database-generated flow_id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_allocation_flow
    {
        /// <summary>
        /// Leave flow_id unset on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string card_id { get; set; }
        public string new_oper_id { get; set; }
        public string old_oper_id { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
    }
}
