/*
 * Row made only of a three-part key, plan_no, branch_no and server_no in that order; key-ordered
 * reads sort by those three in turn.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_ws_plan_stored
    {
        [Key, Column(Order = 0)]
        public string plan_no { get; set; }
        [Key, Column(Order = 1)]
        public string branch_no { get; set; }
        [Key, Column(Order = 2)]
        public string server_no { get; set; }
    }
}
