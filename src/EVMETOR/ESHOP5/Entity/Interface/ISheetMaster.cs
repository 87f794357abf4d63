namespace EVMETOR.ESHOP5.Entity.Interface
{
    /// <summary>
    /// The head row of any business sheet.
    /// </summary>
    public interface ISheetMaster
    {
        string sheet_no { get; set; }
    }
}
