/*
 * Adds limit_qty, pre_saleqty, two sale prices, rate_flag and sup_rate to the columns of
 * BaseBusinessDetail.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_dm_sheet_detail : BaseBusinessDetail
    {
        /// <summary>
        /// Only old_saleprice is nullable; the other decimals are 0 when unset.
        /// </summary>
        public decimal limit_qty { get; set; }
        public decimal? old_saleprice { get; set; }
        public decimal pre_saleqty { get; set; }
        public string rate_flag { get; set; }
        public decimal spec_saleprice { get; set; }
        public decimal sup_rate { get; set; }
    }
}
