namespace EVMETOR.ESHOP5.Domain.Lantelin.Contract
{
    /// <summary>
    /// MB单参数. The MB sheet service holds one but reads no setting of its own through it.
    /// </summary>
    public interface IMBSetting
    {
    }
}
