/*
 * Data carrier for item master records, adding nothing to BaseBusinessMasterDTO.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ItemMasterDTO : BaseBusinessMasterDTO
    {
    }
}
