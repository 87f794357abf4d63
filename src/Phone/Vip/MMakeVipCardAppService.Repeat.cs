/*
 * Declares the VIP card application service class on BaseAppService, with no members.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone.Vip
{
    public class MMakeVipCardAppService : BaseAppService
    {
    }
}
