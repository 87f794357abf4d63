/*
 * Plain data holder that pairs a plan_no with its approve_flag and stop_flag strings.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipRepurchaseMarketingDTO
    {
        public string approve_flag { get; set; }
        public string plan_no { get; set; }
        public string stop_flag { get; set; }
    }
}
