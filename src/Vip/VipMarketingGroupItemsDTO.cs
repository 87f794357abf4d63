/*
 * Plain data holder for a selectable filter item: its number, name, category, description, memo
 * and a sequence kept as a string.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipMarketingGroupItemsDTO
    {
        public string brief_desc { get; set; }
        public string category { get; set; }
        public string english_name { get; set; }
        public string item_name { get; set; }
        public string item_no { get; set; }
        public string memo { get; set; }
        public string sequence { get; set; }
    }
}
