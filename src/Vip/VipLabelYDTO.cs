/*
 * Has the same three string fields as VipLabelTDTO: tag_id, tag_name and memo.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipLabelYDTO
    {
        public string memo { get; set; }
        public string tag_id { get; set; }
        public string tag_name { get; set; }
    }
}
