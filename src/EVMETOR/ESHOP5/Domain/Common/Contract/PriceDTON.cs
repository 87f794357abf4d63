namespace EVMETOR.ESHOP5.Domain.Common.Contract
{
    /// <summary>
    /// A price of an item that may be missing (the wholesale price in effect, for one).
    /// </summary>
    public class PriceDTON
    {
        public string item_no { get; set; }

        public decimal? price { get; set; }

        public string price_type { get; set; }
    }
}
