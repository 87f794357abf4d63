using EVMETOR.ESHOP5.Domain.Stm.Contract;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// JO单参数; the sheet reads no setting of its own.
    /// </summary>
    public class JOSetting : IJOSetting
    {
    }
}
