namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// A reminder shown on a menu of the home page.
    /// </summary>
    public class TipModData
    {
        public string MenuID { get; set; }

        public bool IsShow { get; set; }

        public string Param { get; set; }

        /// <summary>The number shown on the reminder, such as the count of sheets waiting.</summary>
        public string MsgNum { get; set; }
    }
}
