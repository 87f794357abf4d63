/*
 * Carries the prices of one item at one branch for the PX price sheet. PXValidator.GetPXPriceList
 * sets only item_no, branch_no, price, base_price and sale_price. The member prices, scheme price,
 * the numbered wholesale prices and ly_rate stay null there. Every price is nullable, so a missing
 * price is null rather than zero.
 */
namespace EVMETOR.ESHOP5.Domain.Bas.Contract
{
    /// <summary>
    /// The prices of an item at a branch, as the price sheets show them before a change.
    /// </summary>
    public class PXPriceDTO
    {
        public string item_no { get; set; }

        public string branch_no { get; set; }

        /// <summary>进价</summary>
        public decimal? price { get; set; }

        /// <summary>批发价</summary>
        public decimal? base_price { get; set; }

        /// <summary>售价</summary>
        public decimal? sale_price { get; set; }

        public decimal? vip_price { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? base_price1 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? base_price5 { get; set; }
        public decimal? base_price6 { get; set; }
        public decimal? base_price7 { get; set; }
        public decimal? base_price8 { get; set; }
        public decimal? ly_rate { get; set; }
    }
}
