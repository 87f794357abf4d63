namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// JO单参数. The JO sheet service holds one but reads no setting of its own through it.
    /// </summary>
    public interface IJOSetting
    {
    }
}
