namespace EVMETOR.ESHOP5.Entity.Interface
{
    /// <summary>
    /// A line row of any business sheet.
    /// </summary>
    public interface ISheetDetail
    {
        string sheet_no { get; set; }

        decimal flow_id { get; set; }
    }
}
