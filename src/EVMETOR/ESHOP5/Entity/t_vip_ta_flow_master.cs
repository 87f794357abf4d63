/*
 * Master row deriving from CommunicationMaster, keyed by the code-supplied sheet_no. primary_key
 * overrides the base member to return sheet_no and is NotMapped, so it has no column. oper_date
 * overrides the base property and is mapped as a column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_ta_flow_master : CommunicationMaster
    {
        [Key]
        public string sheet_no { get; set; }
        [NotMapped]
        public override string primary_key { get { return sheet_no; } }
        public string approve_flag { get; set; }
        public DateTime? confirm_date { get; set; }
        public string confirm_man { get; set; }
        public override DateTime? oper_date { get; set; }
        public string oper_man { get; set; }
        public string plan_no { get; set; }
        public string sale_id { get; set; }
    }
}
