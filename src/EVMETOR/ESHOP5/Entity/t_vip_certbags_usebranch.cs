/*
 * Pairs certbags_id with use_branch_no as the whole two-part key, so each pair is stored once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_certbags_usebranch
    {
        [Key, Column(Order = 0)]
        public string certbags_id { get; set; }
        [Key, Column(Order = 1)]
        public string use_branch_no { get; set; }
    }
}
