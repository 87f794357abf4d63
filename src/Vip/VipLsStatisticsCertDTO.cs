/*
 * Plain data holder that pairs a cert_code with the plan_no it belongs to.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipLsStatisticsCertDTO
    {
        public string cert_code { get; set; }
        public string plan_no { get; set; }
    }
}
