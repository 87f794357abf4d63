/*
 * Plain data holder that carries a single use_branch_no string.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipCertBagUseBranchDTO
    {
        public string use_branch_no { get; set; }
    }
}
