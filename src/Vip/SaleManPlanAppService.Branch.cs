using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class SaleManPlanAppService
    {
        /// <summary>The branch the salesperson belongs to (t_rm_saleman.branch_no), or null when the salesperson or the branch is not on file.</summary>
        protected t_bd_branch_info GetBranchBySaleId(string saleId)
        {
            return (from s in Repository.t_rm_saleman
                    where s.sale_id == saleId
                    join b in Repository.t_bd_branch_info on s.branch_no equals b.branch_no
                    select b).FirstOrDefault();
        }
    }
}
