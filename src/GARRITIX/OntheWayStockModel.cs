namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 在途库存: what of an item is on its way to a branch.
    /// </summary>
    public class OntheWayStockModel
    {
        public string item_no { get; set; }

        public decimal? on_the_way_stock { get; set; }
    }
}
