/*
 * One row per flow_id and service_id pair, in that key order; neither is generated, so the caller
 * sets both, and flow_no is a separate plain decimal.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_appointment_service
    {
        [Key, Column(Order = 0)]
        public decimal flow_id { get; set; }
        [Key, Column(Order = 1)]
        public string service_id { get; set; }
        public string branch_no { get; set; }
        public decimal flow_no { get; set; }
    }
}
