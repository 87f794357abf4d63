/*
 * Links cert_code to branch_no under a two-part key. A code sent to branches 01 and 02 has two
 * rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_giftcert_sendbranch
    {
        [Key, Column(Order = 0)]
        public string cert_code { get; set; }
        [Key, Column(Order = 1)]
        public string branch_no { get; set; }
    }
}
