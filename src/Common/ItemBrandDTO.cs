namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>A brand in a lookup list or tree: its number, name and parent brand.</summary>
    public class ItemBrandDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public string pid { get; set; }
    }
}
