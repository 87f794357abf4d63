/*
 * Plain data holder for a certificate row with its card_type and send_type, and a nullable amount
 * and send count.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipNormalCertDTO
    {
        public string card_type { get; set; }
        public decimal? cert_amt { get; set; }
        public string cert_code { get; set; }
        public string cert_type { get; set; }
        public decimal? send_num { get; set; }
        public string send_type { get; set; }
    }
}
