/*
 * Response that returns a count, lists of t_sys_system and t_sys_branch_option entities, and a
 * maximum flow id held as a long.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public class SysParamResponse: ApiResponse
    {
        public int Count { get; set; }
        public List<t_sys_system> systemInfo { get; set; }
        public List<t_sys_branch_option> branchOption { get; set; }
        public long maxFlowId { get; set; }
    }
}
