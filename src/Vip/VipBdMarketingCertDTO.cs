/*
 * Plain data holder for a certificate row: a code and type as strings, plus a nullable amount and
 * send count.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipBdMarketingCertDTO
    {
        public decimal? cert_amt { get; set; }
        public string cert_code { get; set; }
        public string cert_type { get; set; }
        public decimal? send_num { get; set; }
    }
}
