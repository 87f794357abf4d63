namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The lookup settings of the return-goods sheet's item scan: filterItemNoType, the item type
    /// (combine_sta) that may not take part in the sheet.
    /// </summary>
    public class HqParams
    {
        public string filterItemNoType { get; set; }
    }
}
