namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// KO单参数. The KO sheet service holds one but reads no setting of its own through it.
    /// </summary>
    public interface IKOSetting
    {
    }
}
