using EVMETOR.ESHOP5.Domain.Pur.Contract;

namespace EVMETOR.ESHOP5.Domain.Pur.Implement
{
    /// <summary>
    /// The purchase settings, as the YX sheet reads them.
    /// </summary>
    public class YXSetting : POSetting, IYXSetting
    {
    }
}
