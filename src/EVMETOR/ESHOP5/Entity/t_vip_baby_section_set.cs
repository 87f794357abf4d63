/*
 * Maps one row per section_id with a name, preg_type, time_type, and a range from a nullable
 * section_start to section_end.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_baby_section_set
    {
        [Key]
        public string section_id { get; set; }
        public string memo { get; set; }
        public string preg_type { get; set; }
        public int? section_end { get; set; }
        public string section_name { get; set; }
        public int? section_start { get; set; }
        public string time_type { get; set; }
    }
}
