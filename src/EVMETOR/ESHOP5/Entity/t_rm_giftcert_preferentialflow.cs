/*
 * Maps rows under a three-part key of flow_no, flow_id and giftcert_no. A row is unique only for
 * the whole triple.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_giftcert_preferentialflow
    {
        [Key, Column(Order = 0)]
        public string flow_no { get; set; }
        [Key, Column(Order = 1)]
        public int flow_id { get; set; }
        [Key, Column(Order = 2)]
        public string giftcert_no { get; set; }
    }
}
