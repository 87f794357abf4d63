using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 机构应用服务: the branches a branch heads, for the sheets that settle over a header branch and
    /// its stores (the supplier payment sheet DP over "ALL").
    /// </summary>
    public class BranchAppService : BaseAppService
    {
        /// <summary>下属机构: the numbers of the branches whose branch_header is branchNo (branchNo itself left out).</summary>
        public List<string> GetSubBranchNoList(string branchNo)
        {
            return Repository.t_bd_branch_info
                .Where(b => b.branch_header == branchNo && b.branch_no != branchNo)
                .Select(b => b.branch_no)
                .ToList();
        }
    }
}
