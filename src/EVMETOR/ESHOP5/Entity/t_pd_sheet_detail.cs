/*
 * Describes a pd sheet line adding diff_price, scheme_price and plan_scheme_price to
 * BaseBusinessDetail.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_pd_sheet_detail : BaseBusinessDetail
    {
        public decimal? diff_price { get; set; }
        public decimal? plan_scheme_price { get; set; }
        public decimal? scheme_price { get; set; }
    }
}
