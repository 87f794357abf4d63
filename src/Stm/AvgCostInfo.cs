namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The moving average cost of an item at a branch and the item's purchase tax rate, as the
    /// price/cost change sheet shows them beside a line.
    /// </summary>
    public class AvgCostInfo
    {
        public string item_no { get; set; }

        public decimal? avgCost { get; set; }

        public decimal? taxRate { get; set; }
    }
}
