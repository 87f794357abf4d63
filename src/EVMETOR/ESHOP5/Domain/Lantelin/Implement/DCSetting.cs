using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;

namespace EVMETOR.ESHOP5.Domain.Lantelin.Implement
{
    /// <summary>
    /// 盘点单参数, read from the system settings on every call.
    /// </summary>
    public class DCSetting : IDCSetting
    {
        private readonly ISysSettingService _sysSetting = new SysSettingService();

        public bool DCRepeatItemAllowed() { return _sysSetting.ShowSysVarId("dc_repeat_item_allowed"); }
    }
}
