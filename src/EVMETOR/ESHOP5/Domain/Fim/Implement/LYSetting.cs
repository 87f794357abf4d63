using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Fim.Contract;

namespace EVMETOR.ESHOP5.Domain.Fim.Implement
{
    /// <summary>
    /// 联营结算参数, read from the system settings on every call.
    /// </summary>
    public class LYSetting : ILYSetting
    {
        private readonly ISysSettingService _sysSetting = new SysSettingService();

        public bool BillSummaryMode() { return _sysSetting.ShowSysVarId("bill_summary_mode"); }
    }
}
