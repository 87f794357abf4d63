/*
 * Lookup row pairing the code-supplied key deduct_no with deduct_name.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_saleman_deduct_type
    {
        [Key]
        public string deduct_no { get; set; }
        public string deduct_name { get; set; }
    }
}
