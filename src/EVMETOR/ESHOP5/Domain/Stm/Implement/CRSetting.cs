using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Contract;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// 盘点单参数, read from the system settings on every call.
    /// </summary>
    public class CRSetting : ICRSetting
    {
        private readonly ISysSettingService _sysSetting = new SysSettingService();

        public bool CRRepeatItemAllowed() { return _sysSetting.ShowSysVarId("cr_repeat_item_allowed"); }
    }
}
