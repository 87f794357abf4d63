using EVMETOR.ESHOP5.Domain.Lantelin.Contract;

namespace EVMETOR.ESHOP5.Domain.Lantelin.Implement
{
    /// <summary>
    /// 领料单参数; the sheet reads no setting of its own.
    /// </summary>
    public class LliaoOutSetting : ILliaoOutSetting
    {
    }
}
