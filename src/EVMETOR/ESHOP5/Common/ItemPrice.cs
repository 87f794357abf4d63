namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// An item's price as the price lookups hand it on (getItemPriceBase): the item (ItemNo), the price (Price) and,
    /// for the lookup of wholesale prices, the same price as BatchPrice. An item the lookup does not know reads as
    /// a new ItemPrice, without prices.
    /// </summary>
    public class ItemPrice
    {
        public virtual string ItemNo { get; set; }

        public virtual decimal? Price { get; set; }

        public virtual decimal? BatchPrice { get; set; }
    }
}
