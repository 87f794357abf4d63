/*
 * Row keyed only by the identity flow_id, so several rows may share deduct_no and sale_id.
 * start_goal and end_goal are strings, unlike the decimal deduct_rate, so they sort as text, with
 * "10" before "9".
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_saleman_deduct_detail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public string deduct_no { get; set; }
        public decimal? deduct_rate { get; set; }
        public string end_goal { get; set; }
        public string flag { get; set; }
        public string sale_id { get; set; }
        public string start_goal { get; set; }
    }
}
