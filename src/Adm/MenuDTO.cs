/*
 * Carries one menu entry as plain settable properties; menu_order is nullable, so an entry can
 * lack a numeric order, unlike the string m_order.
 */
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Adm
{
	public class MenuDTO
	{
        public string menu_id { get; set; }
        public string menu_name { get; set; }
        public string menu_code { get; set; }
        public string menu_type { get; set; }
        public string open_type { get; set; }
        public int? menu_order { get; set; }
        public string m_order { get; set; }
    }
}
