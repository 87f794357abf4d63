using EVMETOR.ESHOP5.Domain.Stm.Contract;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// 门店盘点参数; the sheet reads no setting of its own.
    /// </summary>
    public class PDSetting : IPDSetting
    {
    }
}
