/*
 * Maps one row per refer_no to its field, refer_name and refer_type text.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_sheet_referinfolist
    {
        [Key]
        public string refer_no { get; set; }
        public string field { get; set; }
        public string refer_name { get; set; }
        public string refer_type { get; set; }
    }
}
