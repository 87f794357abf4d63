using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Contract;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// OO单参数, read from the system settings on every call.
    /// </summary>
    public class OOSetting : IOOSetting
    {
        private readonly ISysSettingService _sysSetting = new SysSettingService();

        public bool ReasonMust() { return _sysSetting.ShowSysVarId("oo_reason_must"); }
    }
}
