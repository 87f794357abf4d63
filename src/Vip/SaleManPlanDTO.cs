/*
 * Carries a salesperson plan record of sale id and name, branch number and name, memo and flag, on
 * top of BaseEntityDTO.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class SaleManPlanDTO : BaseEntityDTO
    {
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string memo { get; set; }
        public string flag { get; set; }
    }
}
