namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>The code and name of an item added to a return sheet's lines.</summary>
    public class ROItemAddDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
    }
}
