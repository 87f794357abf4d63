using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Contract;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// 盘点记录单参数, read from the system settings on every call.
    /// </summary>
    public class YPSetting : IYPSetting
    {
        private readonly ISysSettingService _sysSetting = new SysSettingService();

        public bool RepeatItemAllowed() { return _sysSetting.ShowSysVarId("yp_repeat_item_allowed"); }
    }
}
