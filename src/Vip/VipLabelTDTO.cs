/*
 * Plain data holder for a tag row: tag_id, tag_name and memo, all strings.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipLabelTDTO
    {
        public string memo { get; set; }
        public string tag_id { get; set; }
        public string tag_name { get; set; }
    }
}
