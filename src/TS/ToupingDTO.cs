using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.TS
{
    /// <summary>
    /// One row of the price-change query: the rule value (the changed price on its second row),
    /// the item name, the sale price and the day's quantity sold.
    /// </summary>
    public class ItemPrice
    {
        public long No { get; set; }
        public string rule_val { get; set; }
        public string ItemName { get; set; }
        public decimal SalePrice { get; set; }
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// A price change on the big screen: rank, item, old sale price and new price.
    /// </summary>
    public class ItemPriceDTO
    {
        public long No { get; set; }
        public string ItemName { get; set; }
        public decimal SalePrice { get; set; }
        public decimal Price { get; set; }
    }

    /// <summary>
    /// A price change on the big screen with today's quantity sold.
    /// </summary>
    public class ItemPrice2DTO : ItemPriceDTO
    {
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// Data of one big-screen chart: title, subtitle, legend, x axis labels and one series per
    /// legend entry.
    /// </summary>
    public class eChartDTO<T>
    {
        public string title { get; set; }
        public string sub_title { get; set; }
        public string[] legend { get; set; }
        public string[] xAxis { get; set; }
        public List<T[]> yAxis { get; set; }
    }
}
