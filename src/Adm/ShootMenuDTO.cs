/*
 * Carries a menu's identifier and display name as plain data.
 */
namespace EVMETOR.ESHOP5.Application.Adm
{
    public class ShootMenuDTO
    {
        public string menuId { get; set; }
        public string menuName { get; set; }
    }

}
