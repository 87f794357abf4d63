/*
 * Empty data carrier with no base type and no members.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ItemOrderDTO
    {
        
    }
}
