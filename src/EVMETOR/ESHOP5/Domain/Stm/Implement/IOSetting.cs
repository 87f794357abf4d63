using EVMETOR.ESHOP5.Domain.Stm.Contract;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// 出入库单参数; the sheet reads no setting of its own.
    /// </summary>
    public class IOSetting : IIOSetting
    {
    }
}
