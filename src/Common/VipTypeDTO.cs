namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>A member card type in a lookup list: its number, name and memo.</summary>
    public class VipTypeDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public string memo { get; set; }
    }
}
