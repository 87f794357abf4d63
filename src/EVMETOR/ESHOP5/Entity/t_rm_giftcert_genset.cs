/*
 * Maps one gen_type string per cert_code. Because cert_code is the key, each code has at most one
 * row.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_giftcert_genset
    {
        [Key]
        public string cert_code { get; set; }
        public string gen_type { get; set; }
    }
}
