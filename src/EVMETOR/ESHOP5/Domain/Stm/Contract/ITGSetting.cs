namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// TG单参数. The TG sheet service holds one but reads no setting of its own through it.
    /// </summary>
    public interface ITGSetting
    {
    }
}
