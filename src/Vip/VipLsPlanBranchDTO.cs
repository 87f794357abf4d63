/*
 * Plain data holder that links a plan_no to a branch_no.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipLsPlanBranchDTO
    {
        public string branch_no { get; set; }
        public string plan_no { get; set; }
    }
}
