/*
 * One row per typ, the key, with its typ_name.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_branch_type
    {
        [Key]
        public string typ { get; set; }
        public string typ_name { get; set; }
    }
}
