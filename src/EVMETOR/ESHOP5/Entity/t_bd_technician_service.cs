/*
 * Links a technician_no to each service_id it offers; the pair is the key, so each link appears
 * once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_technician_service
    {
        [Key, Column(Order = 0)]
        public string technician_no { get; set; }
        [Key, Column(Order = 1)]
        public string service_id { get; set; }
    }
}
