using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DIAppService
    {
        /// <summary>配置参数：允许跨直调 (the distribution setting garritix_in_out), as the DO reads it.</summary>
        public bool GarritixInOut
        {
            get { return _doSetSrv.GarritixInOut(); }
        }

        /// <summary>配置参数：区域允许代要货调入调出 (area_garritix_in_out).</summary>
        public bool AreaGarritixInOut
        {
            get { return _doSetSrv.AreaGarritixInOut(); }
        }

        /// <summary>The branch (t_bd_branch_info) of a number.</summary>
        private t_bd_branch_info GetBranchInfo(string branchNo)
        {
            return new BranchService().GetBranchInfo(branchNo);
        }

        /// <summary>
        /// The lines of a receipt with their items' descriptions, class and brand names, and the stock of the sending
        /// (my_stock) and receiving (other_stock) branches, in line order.
        /// </summary>
        private List<DIDetailDTO> GetDetailBySql(string sheet_no)
        {
            return Repository.QueryReadUncommitted<DIDetailDTO>(SheetDetailSql.Im, new SqlParameter("@sheet_no", sheet_no));
        }
    }
}
