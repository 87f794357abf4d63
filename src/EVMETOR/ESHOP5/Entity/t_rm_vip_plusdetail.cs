/*
 * Adds memo and a nullable plus_price to BaseBusinessDetail.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_plusdetail : BaseBusinessDetail
    {
        public string memo { get; set; }
        public decimal? plus_price { get; set; }
    }
}
