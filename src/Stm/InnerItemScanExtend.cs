namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The settings of the stock-count sheet's item scan: filterItemNoType, the item type
    /// (item_no_type) that may not be counted on the sheet.
    /// </summary>
    public class InnerItemScanExtend
    {
        public string filterItemNoType { get; set; }
    }
}
