namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Quantity of an item on open (unapproved) sales orders: the pre-sold quantity.
    /// </summary>
    public class PresellHelp
    {
        public string item_no { get; set; }

        public decimal? presell_qty { get; set; }
    }
}
