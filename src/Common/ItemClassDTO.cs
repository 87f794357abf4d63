namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>An item class in a lookup list or tree: its number, name and parent class.</summary>
    public class ItemClassDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public string pid { get; set; }
    }
}
