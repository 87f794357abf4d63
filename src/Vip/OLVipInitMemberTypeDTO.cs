/*
 * Describes a member type (type_id, type_name, memo) tied to a branch by branch_no and
 * branch_name, and also carries a list of branch numbers in branchNoList.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class OLVipInitMemberTypeDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public List<string> branchNoList { get; set; }
        public string memo { get; set; }
        public string type_id { get; set; }
        public string type_name { get; set; }
    }
}
