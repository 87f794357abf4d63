/*
 * Maps each sheet_id key to its sheet_name.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_sheet_no
    {
        [Key]
        public string sheet_id { get; set; }
        public string sheet_name { get; set; }
    }
}
