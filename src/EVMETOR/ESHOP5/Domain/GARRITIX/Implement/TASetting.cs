/*
 * Reads the one return-sheet switch, sale_to_try_appr_hq, through a settings service that each
 * instance holds privately.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;

namespace EVMETOR.ESHOP5.Domain.GARRITIX.Implement
{
    /// <summary>
    /// 退单参数.
    /// </summary>
    public class TASetting : ITASetting
    {
        private readonly ISysSettingService _sysSetting = new SysSettingService();

        public bool SaleToTryApprHQ() { return _sysSetting.ShowSysVarId("sale_to_try_appr_hq"); }
    }
}
