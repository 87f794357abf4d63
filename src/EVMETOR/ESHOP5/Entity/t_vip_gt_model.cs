/*
 * Maps one row per model_no with talk_type and talk_content text, a status, and nullable
 * valid_days.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_gt_model
    {
        [Key]
        public string model_no { get; set; }
        public string memo { get; set; }
        public string model_name { get; set; }
        public string status { get; set; }
        public string talk_content { get; set; }
        public string talk_type { get; set; }
        public int? valid_days { get; set; }
    }
}
