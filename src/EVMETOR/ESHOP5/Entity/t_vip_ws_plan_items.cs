/*
 * Lookup row pairing the code-supplied key project_no with project_name.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_ws_plan_items
    {
        [Key]
        public string project_no { get; set; }
        public string project_name { get; set; }
    }
}
