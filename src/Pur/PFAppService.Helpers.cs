using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PFAppService
    {
        /// <summary>The branches, read when a saved sheet's branch list is named for the screen.</summary>
        private List<t_bd_branch_info> branchInfoList
        {
            get { return Repository.t_bd_branch_info.ToList(); }
        }
    }
}
