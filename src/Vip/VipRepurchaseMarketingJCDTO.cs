/*
 * Plain data holder that pairs a branch_no with a jc_plan_no.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipRepurchaseMarketingJCDTO
    {
        public string branch_no { get; set; }
        public string jc_plan_no { get; set; }
    }
}
