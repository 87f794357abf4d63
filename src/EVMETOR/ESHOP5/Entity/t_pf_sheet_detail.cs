/*
 * Describes a pf sheet line adding new_price, old_price, old_saleprice and spec_saleprice to
 * BaseBusinessDetail.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_pf_sheet_detail : BaseBusinessDetail
    {
        public decimal? new_price { get; set; }
        public decimal? old_price { get; set; }
        public decimal? old_saleprice { get; set; }
        public decimal? spec_saleprice { get; set; }
    }
}
