/*
 * Declares no members, so it carries no data of its own.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CFOrderDTO
    {
    }
}
