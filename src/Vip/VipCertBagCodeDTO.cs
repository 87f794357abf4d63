/*
 * Plain data holder for a certificate code row: code and type strings, plus a nullable amount and
 * count.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipCertBagCodeDTO
    {
        public decimal? cert_amt { get; set; }
        public string cert_code { get; set; }
        public decimal? cert_num { get; set; }
        public string cert_type { get; set; }
    }
}
