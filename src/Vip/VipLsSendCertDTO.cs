/*
 * Plain data holder for a send certificate row: cert_code, plan_no and a nullable send_num.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipLsSendCertDTO
    {
        public string cert_code { get; set; }
        public string plan_no { get; set; }
        public decimal? send_num { get; set; }
    }
}
