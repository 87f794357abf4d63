namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// 预占库存: an item's stock at a branch and the quantity other pending (unapproved) sheets already hold of it, for
    /// the sheets that warn before selling or delivering more than is free (wholesale SO/UO, delivery DO).
    /// </summary>
    public class PreStockHelp
    {
        public string item_no { get; set; }
        /// <summary>The quantity the pending sheets hold.</summary>
        public decimal? preStock_Qty { get; set; }
        /// <summary>The branch's stock.</summary>
        public decimal? stock_qty { get; set; }
    }
}
