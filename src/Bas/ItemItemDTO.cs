/*
 * Data carrier for item rows, adding no members to BaseItemDTO.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ItemItemDTO : BaseItemDTO
    {
    }
}
