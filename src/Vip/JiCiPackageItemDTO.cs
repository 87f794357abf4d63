/*
 * Declares an empty class with no properties, fields or base type.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class JiCiPackageItemDTO
    {}
}
