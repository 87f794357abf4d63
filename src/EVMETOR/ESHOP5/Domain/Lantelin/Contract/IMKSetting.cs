namespace EVMETOR.ESHOP5.Domain.Lantelin.Contract
{
    /// <summary>
    /// MK单参数. The MK sheet service holds one but reads no setting of its own through it.
    /// </summary>
    public interface IMKSetting
    {
    }
}
