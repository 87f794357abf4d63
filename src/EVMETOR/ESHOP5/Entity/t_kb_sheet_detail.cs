/*
 * Describes a kb sheet line with kb_qty, kb_amt, old_price, new_price and price_balance. All are
 * nullable and stored as given.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_kb_sheet_detail : BaseBusinessDetail
    {
        public decimal? kb_amt { get; set; }
        public decimal? kb_qty { get; set; }
        public decimal? new_price { get; set; }
        public decimal? old_price { get; set; }
        public decimal? price_balance { get; set; }
    }
}
