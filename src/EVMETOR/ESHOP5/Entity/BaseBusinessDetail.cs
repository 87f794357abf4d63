namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Columns every business sheet line row has.
    /// </summary>
    public class BaseBusinessDetail : BaseSheetDetail
    {
        public string item_no { get; set; }
        public decimal? row_id { get; set; }
    }
}
