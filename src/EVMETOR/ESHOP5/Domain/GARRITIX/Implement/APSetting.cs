using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;

namespace EVMETOR.ESHOP5.Domain.GARRITIX.Implement
{
    /// <summary>
    /// 要货申请参数: the DO settings.
    /// </summary>
    public class APSetting : DOSetting, IAPSetting
    {
    }
}
