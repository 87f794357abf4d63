using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The head of a price/cost change sheet (PC, t_pc_price_flow_master): the branch, the branches it applies to and whether its lines were imported.
    /// </summary>
    public class PCMasterDTO : BaseBusinessMasterDTO
    {
        public string branchNo { get; set; }

        public string branch_list { get; set; }

        public string import_flag { get; set; }
    }
}
